/*
 * Scrolls the bubble image's main texture vertically by the elapsed seconds each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelInfoPanel : MonoBehaviour {

	public Image BubbleImage;

	private float offset;

	void Start () {
		
	}
	
	void Update () {
		offset += Time.deltaTime;
		BubbleImage.material.SetTextureOffset ("_MainTex", new Vector2(0, offset));
	}
}
