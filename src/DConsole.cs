using UnityEngine;

/// <summary>
/// The map's debug console. The map keeps a reference to it and calls nothing on it.
/// </summary>
public class DConsole : MonoBehaviour
{
}
