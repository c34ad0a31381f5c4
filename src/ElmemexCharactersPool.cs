using UnityEngine;

/// <summary>
/// The characters that speak in level messages, as the "ElmemexCharactersPool" data asset holds
/// them.
/// </summary>
public class ElmemexCharactersPool : ScriptableObject
{
    public static ElmemexCharactersPool Initialize()
    {
        return Resources.Load<ElmemexCharactersPool>("ElmemexCharactersPool");
    }
}
