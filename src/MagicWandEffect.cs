using System;
using UnityEngine;

/// <summary>
/// The magic wand's strike: OnExplode is raised once, ExplodeTime seconds after the wand appears.
/// </summary>
public class MagicWandEffect : MonoBehaviour
{
	public float ExplodeTime = 0.6f;

	public event Action OnExplode;

	private float time;
	private bool exploded;

	private void Update()
	{
		if (exploded)
		{
			return;
		}
		time += Time.deltaTime;
		if (time >= ExplodeTime)
		{
			exploded = true;
			if (OnExplode != null)
			{
				OnExplode();
			}
		}
	}
}
