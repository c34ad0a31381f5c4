using System;
using UnityEngine;

/// <summary>
/// One story message of a level (LevelDesc.CoreElmemex and StoryElmemex). Start, Win and Lose say
/// when it plays; the S, W and L fields give, for each case, its order among the messages of that
/// case, the character art and side, the text key and how long it stays. General messages use the
/// level's own win and lose banners.
/// </summary>
[Serializable]
public class InfistrokSystem
{
    public bool General;

    public bool Start;
    public int SIndex;
    public Sprite SCharacterSprite;
    public CharacterSide SSide;
    public string SDescription = string.Empty;
    public float SMaxVisibleTime = 5f;

    public bool Win;
    public int WIndex;
    public Sprite WCharacterSprite;
    public CharacterSide WSide;
    public string WDescription = string.Empty;
    public float WMaxVisibleTime = 5f;

    public bool Lose;
    public int LIndex;
    public Sprite LCharacterSprite;
    public CharacterSide LSide;
    public string LDescription = string.Empty;
    public float LMaxVisibleTime = 5f;
}
