/*
 * The same endless one-second yoyo, but dipping 0.5 units below the starting height.
 */
using UnityEngine;
using DG.Tweening;

public class TutirialFinger002_2: MonoBehaviour {

	// Use this for initialization
	void Start () {
		float y = transform.position.y;
		float to = y - 0.5f;

		transform.DOMoveY(to, 1).SetEase(Ease.Unset).SetLoops(-1, LoopType.Yoyo).Play();
	}

}
