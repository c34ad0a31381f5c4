using UnityEngine;

public static class Utils
{
    /// <summary>
    /// The localized text of a key (the key itself when it has none), with written "\n" turned
    /// into line breaks.
    /// </summary>
    public static string ConvertKey(string key)
    {
        return Localization.GetLocalizedString(key).Replace("\\n", "\n");
    }

    /// <summary>
    /// A copy of the effect prefab at the position, keeping the prefab's rotation.
    /// </summary>
    public static GameObject SpawnParticle(GameObject prefab, Vector3 position)
    {
        return Object.Instantiate(prefab, position, prefab.transform.rotation);
    }

    /// <summary>
    /// As SpawnParticle, with the effect made a child of parent so that it goes with it.
    /// </summary>
    public static GameObject SpawnParticle(this GameObject parent, GameObject prefab, Vector3 position)
    {
        var particle = SpawnParticle(prefab, position);
        particle.transform.SetParent(parent.transform, true);
        return particle;
    }

    /// <summary>
    /// A new child object of go carrying a T (and the components T requires).
    /// </summary>
    public static T CreateChild<T>(this GameObject go) where T : Component
    {
        var child = new GameObject(typeof(T).Name);
        child.transform.SetParent(go.transform, false);
        return child.AddComponent<T>();
    }

    /// <summary>
    /// Three points from start to end for a curved flight: the middle one is pushed sideways by up
    /// to curvature times the distance, to a random side.
    /// </summary>
    public static Vector3[] GetRandomCurvie(Vector3 start, Vector3 end, float curvature)
    {
        var side = Vector3.Cross(end - start, Vector3.forward).normalized;
        var middle = (start + end) * 0.5f + side * Random.Range(-curvature, curvature) * Vector3.Distance(start, end);
        return new[] { start, middle, end };
    }

    /// <summary>
    /// The length of the polyline through the points.
    /// </summary>
    public static float GetLenth(ref Vector3[] points)
    {
        var length = 0f;
        for (var i = 1; i < points.Length; i++)
            length += Vector3.Distance(points[i - 1], points[i]);
        return length;
    }
}
