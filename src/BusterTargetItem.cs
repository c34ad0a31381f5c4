using UnityEngine;

/// <summary>
/// Plain data for one booster target: a sprite and how many are needed.
/// </summary>
public class BusterTargetItem
{
    /// <summary>
    /// Спрайт цели
    /// </summary>
    public Sprite ItemSprite;
    /// <summary>
    /// Количество одинаковых в целях
    /// </summary>
    public int ItemCount;
    /// <summary>
    /// Присутствует ли данный элемент целей бустера(необходимо для двух целей)
    /// </summary>
    public bool TargetGroup;
}
