/*
 * Each frame, deactivates its own object while GameGlobals.ViewingVideoOffers is true.
 */
using UnityEngine;
using UnityEngine.UI;

public class ADButtonHelper : MonoBehaviour
{
    private void Update()
    {
        var globals = GameGlobals.Instance;
        this.gameObject.SetActive(!globals.ViewingVideoOffers);
    }
}
