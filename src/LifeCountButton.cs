using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lives counter at the top of the screen: the number of lives, and beside it the time until
/// the next life, the time left of unlimited lives, or "full". A press is passed on through
/// OnLife.
/// </summary>
public class LifeCountButton : MonoBehaviour
{
    public Text CountText;

    public Text TimeText;

    public event Action OnLife;

    public void Initialization(float hp)
    {
        // Mirrors the currency counter: 40 to the left, with Y at half of hp minus 60.
        transform.localPosition = new Vector3(-40, hp / 2 - 60, 0);
        UpdateTexts();
    }

    public void Destroy()
    {
        OnLife = null;
    }

    public void OnLifeButton()
    {
        if (OnLife != null)
            OnLife();
    }

    private void Update()
    {
        UpdateTexts();
    }

    private void UpdateTexts()
    {
        GameGlobals globals = GameGlobals.Instance;
        CountText.text = globals.LifeCount.ToString();

        if (globals.UndyendTime > globals.GlobalIngameTime)
            TimeText.text = StringHelper.TimeToString((float)(globals.UndyendTime - globals.GlobalIngameTime).TotalSeconds);
        else if (globals.LifeCount < GameGlobals.MaxLifes)
            TimeText.text = StringHelper.TimeToString((float)(globals.TimeToAwardLife - globals.GlobalIngameTime).TotalSeconds);
        else
            TimeText.text = Localization.GetLocalizedString("key_full");
    }
}
