/*
 * Spins the object about its local negative z axis at 20 degrees per second.
 */
using UnityEngine;

public class waterWheel : MonoBehaviour {
    void Update () {
        transform.Rotate(new Vector3(0, 0, -1), Time.deltaTime * 20, Space.Self);
    }
}
