using System;

/// <summary>
/// One gift a level can give when its gift star is won: its kind, the skill it concerns (for
/// power-up and skill-level gifts) and its amount. Chapter limits it to the chapter of that name;
/// empty means any chapter.
/// </summary>
[Serializable]
public class GiftDesc
{
    public CSDType Type;

    public string SkillName;

    public int OnGiftCount;

    public string Chapter;
}
