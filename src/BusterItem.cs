/*
 * Displays one booster slot: an icon Image on Item and a count Text. Both init methods show the
 * icon and hide Ray, and differ only in whether Shadow is shown. Both keep the current sprite when
 * passed null. UpdateCount formats with the invariant culture, so the digits do not depend on the
 * device locale.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class BusterItem : MonoBehaviour
{
	public GameObject Item;
	public GameObject Ray;
	public GameObject Shadow;
	public Text Count;
	public Button BusterButton;

	public void InitForScene(Sprite sprite, string count)
	{
		Item.SetActive(true);
		Ray.SetActive(false);
		Shadow.SetActive(true);
		if (sprite != null) Item.GetComponent<Image>().sprite = sprite;
		Count.text = count;
	}

	public void InitForBreaf(Sprite sprite, string count)
	{
		Item.SetActive(true);
		Ray.SetActive(false);
		Shadow.SetActive(false);
		if (sprite != null) Item.GetComponent<Image>().sprite = sprite;
		Count.text = count;
	}

	public void UpdateCount(int count)
	{
		Count.text = count.ToString(CultureInfo.InvariantCulture);
	}

	public Sprite GetSprite()
	{
		return Item.GetComponent<Image>().sprite;
	}

	public Sprite SetSprite(Sprite sprite)
	{
		var newSprite = sprite;
		Item.GetComponent<Image>().sprite = newSprite;

		return newSprite;
	}
}
