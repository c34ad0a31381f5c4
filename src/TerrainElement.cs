/*
 * Records each element's starting local position in Awake; FlatPos maps it through the parent to
 * world space.
 */
using UnityEngine;

public class TerrainElement : MonoBehaviour {
	[System.NonSerialized]
	public Vector3 BasePos;

	protected virtual void Awake()
	{
		BasePos = transform.localPosition;
	}

	public virtual Vector3 PointerPosition()
	{
		return Vector3.zero;
	}

	public virtual Vector3 FlatPos()
	{
		return transform.parent.TransformPoint(BasePos);
	}
}
