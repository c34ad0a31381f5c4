/*
 * Scrolls this renderer's main texture vertically at 0.5 per second, wrapping the offset to zero
 * once it passes 1.
 */
using UnityEngine;

public class waterFlow : MonoBehaviour {
    public Renderer rend;
    private float offset;
    static float scrollSpeed = 0.5f;
    void Start () {
        rend = GetComponent<Renderer>();
    }

    void Update()
    {
        offset += Time.deltaTime * scrollSpeed;
        if (offset > 1f) offset = 0f;
        rend.material.SetTextureOffset("_MainTex", new Vector2(0f, offset));
    }
}
