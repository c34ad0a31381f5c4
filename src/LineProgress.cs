using UnityEngine;
using UnityEngine.UI;
public class LineProgress : MonoBehaviour {
	private Scrollbar ScorePinguinBar;
	public float Percent=100;
	// Use this for initialization
	void Start () {
		ScorePinguinBar = this.gameObject.GetComponent<Scrollbar>();
		ScorePinguinBar.size = 1;
		Percent = 100;
	}
	
	// Update is called once per frame
	void Update () {
		float NewSize = Percent / 100;
		// Closes 2.5% of the remaining gap each frame, so fill speed depends on frame rate.
		ScorePinguinBar.size += ((NewSize - ScorePinguinBar.size) * 0.025f);	
	}
}
