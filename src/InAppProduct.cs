/*
 * Data record for one purchasable item: its per-store IDs, product type, category, the currency
 * amount it grants and its cost.
 */
using System;
using UnityEngine.Purchasing;

public class InAppProduct
{
	public string UnityIAPID;

	public string AppleStoreID;

	public string GoogleStoreID;

	public string WindowsStoreID;

	public ProductType Type;

	public bool Internal;

	public string Category;

	public int Value;

	public int Cost;

	public bool SpecialSale;

	public InAppProduct(string category, int value, int cost)
	{
		this.Category = category;
		this.Value = value;
		this.Cost = cost;
	}

	public InAppProduct()
	{
	}
}
