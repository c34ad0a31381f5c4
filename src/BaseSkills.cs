using System;
using DG.Tweening;
using Farfalla;
using UnityEngine;

#if UNITY_ANDROID || UNITY_IOS || UNITY_IPHONE
#endif

public class BaseSkills : MonoBehaviour
{
    [HideInInspector]
    public Fairy Model { get; set; }
    public event Action<Fairy> OnCharacter;

    protected TypeScreen currentIdScreen;

    public virtual void Destroy()
    {
        OnCharacter = null;
    }

    public void OnClickCharacter()
    {
        if (OnCharacter != null) OnCharacter(this.Model);
    }

    public void OnBlockedCharacter()
    {
    }

    public void OnClickCrown()
    {
    }

    public void OnClickBlock()
    {
    }

    public void OnShareFB()
    {
       
    }

    public void OnShareInstagram()
    {
    }

    protected void UsedSkill(string id)
    {
        Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get(id);
        if (skill == null || skill.Passive || skill.TutorialLock)
        {
            return;
        }

        if (currentIdScreen == TypeScreen.REEL_VIEWER && skill.SkillType == SkillsType.Booster)
        {
            if (skill.Count.Value > 0) SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveBooster(skill.Id);
            else BuySkill(skill.Id);
        }
        else if (currentIdScreen == TypeScreen.DOWN_VIEWER && skill.SkillType == SkillsType.Powerup)
        {
            if (skill.Count.Value > 0) SingletonBehaviour<GameGlobals>.Instance.Skills.ButtonPress(skill.Id);
            else BuySkill(skill.Id);
        }
    }

    public void BuySkill(string skillName)
    {
        Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get(skillName);

        if (skill == null)
            return;

        UIManager.Instance.CreateWindowAndShow<SkillBuyPopUp, INoModel>("popups/SkillBuyPanelPopUp", null, skill);
    }
}
