/*
 * Bobs the object between its start height and 0.5 units above, one second each way, forever.
 */
using UnityEngine;
using DG.Tweening;

public class TutirialFinger002_1 : MonoBehaviour {

	// Use this for initialization
	void Start () {
		float y = transform.position.y;
		float to = y + 0.5f;

		transform.DOMoveY(to, 1).SetEase(Ease.Unset).SetLoops(-1, LoopType.Yoyo).Play();
	}
}
