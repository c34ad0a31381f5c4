// Part of the stand-in for the game's own server (see IntegrationDB), written for this project: the
// purchase catalogue that the server would hold, read from the "PurchaseCatalogue" data asset.
using System.Collections.Generic;
using UnityEngine;

public class PurchaseCatalogue : ScriptableObject
{
    public List<InAppProduct> Products = new List<InAppProduct>();
}
