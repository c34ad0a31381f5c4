/*
 * Puts the trail renderer at sorting order 5 on start.
 */
using UnityEngine;
using UnityEngine.UI;
public class TrailOrder : MonoBehaviour {
	public TrailRenderer trail;
	
	void Start()
	{
		trail.sortingOrder = 5;
	}
}
