/*
 * Removes the GameObject carrying this component when DestroyAfterPlay is called; Unity defers the
 * actual destruction to the end of the frame.
 */
using UnityEngine;

public class AnimationsEvents : MonoBehaviour
{
	public void DestroyAfterPlay()
	{
		Destroy(gameObject);
	}
}
