// The start's scenes: what Unity's scene files would hold. Only the root objects and the objects that the
// game's code looks up by name, tag or type are made here; the rest comes from the game's own code and data.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public static void Register()
    {
        SceneManager.Register(0, Empty);
    }

    static void Empty()
    {
        new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
    }
}
