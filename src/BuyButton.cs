/*
 * Forwards a UI button's product ID to the shared store's purchase entry point.
 */
using UnityEngine;

public class BuyButton : MonoBehaviour
{
	public BuyButton()
	{
	}

	public void Buy(string product)
	{
		Integration.Instance.Store.BuyProductID(product, 0);
	}
}
