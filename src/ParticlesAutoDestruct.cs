using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Put on a particle effect prefab: when the longest of its particle systems has run its duration,
/// it raises OnComplete with the effect's object and destroys that object.
/// </summary>
public class ParticlesAutoDestruct : MonoBehaviour
{
    public event Action<GameObject> OnComplete;

    private IEnumerator Start()
    {
        var duration = GetComponentsInChildren<ParticleSystem>().Select(ps => ps.duration).DefaultIfEmpty(0f).Max();
        yield return new WaitForSeconds(duration);

        if (OnComplete != null)
            OnComplete(gameObject);
        Destroy(gameObject);
    }
}
