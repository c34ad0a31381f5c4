using System;
using UnityEngine;

/// <summary>
/// Moves its object straight toward a target Transform at a fixed speed, following the target as
/// it moves. On arrival it raises OnCatch once and removes itself; the object stays.
/// </summary>
public class ChaseMover : MonoBehaviour
{
    public event Action<GameObject, Transform> OnCatch;

    private Transform _target;
    private float _speed;

    public static ChaseMover Create(GameObject chaser, Transform target, float speed)
    {
        var mover = chaser.AddComponent<ChaseMover>();
        mover._target = target;
        mover._speed = speed;
        return mover;
    }

    private void Update()
    {
        transform.position = Vector3.MoveTowards(transform.position, _target.position, _speed * Time.deltaTime);
        if (transform.position != _target.position)
            return;

        Destroy(this);
        if (OnCatch != null)
            OnCatch(gameObject, _target);
    }
}
