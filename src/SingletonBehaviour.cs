using UnityEngine;

/// <summary>
/// Base of the scene-wide single components (GameGlobals, SoundManager). The first one to wake
/// becomes Instance; once the application quits, Instance is null, so scripts destroyed during
/// shutdown see no singleton.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
    private static T _instance;

    public static T Instance
    {
        get { return _instance; }
    }

    protected virtual void Awake()
    {
        // A destroyed instance equals null, so a new one takes its place.
        if (_instance == null)
        {
            _instance = (T)this;
        }
    }

    public virtual void OnApplicationQuit()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
