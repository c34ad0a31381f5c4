// The start's scenes: what Unity's scene files would hold, read from play/Scenes/<name>.json (the data
// format of src/Assets/Resources, one root whose children are the scene's roots). They hold only the root
// objects and the objects that the game's code looks up by name, tag or type, with the references the
// editor would wire; the engine stand-in gives every other unset reference a blank placeholder.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public static void Register()
    {
        SceneManager.Register(0, () => Build("Map"));
        SceneManager.Register(3, () => Build("Map"));
        SceneManager.Register(2, () => Build("Level"));
    }

    static void Build(string name)
    {
        GameObject holder = UnityEngine.Object.Instantiate(AssetFile.Read(Path.Combine(AppContext.BaseDirectory, "Scenes", name + ".json")));
        foreach (Transform root in holder.transform) root.SetParent(null, false);
        UnityEngine.Object.DestroyImmediate(holder);
    }
}
