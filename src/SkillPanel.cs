/*
 * Shows one fairy and its skill buttons in one of four screen layouts chosen by TypeScreen.
 * Initialization stores the model and mode, then runs every Initialize* step, but only the one
 * matching the mode builds buttons. It wires each button's click to UsedSkill and its recharge
 * completion to a full refresh, then calls UpdateSkill. UpdateSkill destroys the animation objects
 * it spawned, hides decorations, runs the matching Update* step, and copies the fairy's skills
 * onto the buttons by position. DestroebleObjects holds every instantiated animation, and
 * fairyLAnimation points at the latest one for the happy and unlock effects.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Farfalla;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.UI;



public class SkillPanel : BaseSkills
{
    public GameObject FairyOpenEffect;
    public SkillButton SkillButton;
    public Image Backlight;
    public Image Solar;
    public Button CharacterButton;
    public Button BlockedButton;
    public Text CharacterName;
    public Text Description;
    /// <summary>
    /// Animation objects spawned for the current fairy; UpdateSkill recreates this list, so it is
    /// null until the first UpdateSkill call.
    /// </summary>
    private List<GameObject> DestroebleObjects;
    private List<SkillButton> SkillsButtons;
    private bool leftSide;
    /// <summary>
    /// Spine graphic of the most recent AddFairyAnimation instance; it is reassigned on every
    /// refresh.
    /// </summary>
    private SkeletonGraphic fairyLAnimation;
    private Vector3 NormalScale;

    /// <summary>
    /// Row 0 holds x values and row 1 holds y values; column 1 is used on 16:9 screens (20, 80) and
    /// column 0 elsewhere (-40, 0).
    /// </summary>
    private static readonly float[][] SkillPosition =
    {
        new[] { -40f, 20f },
        new[] { 0f, 80f }
    };

    public event Action OnChangeFairy;

    private void InitializeAllFairy()
    {
        if (currentIdScreen != TypeScreen.ALL_VIEWER) return;

        // Builds three placeholder buttons at x = -115, 0 and 115, each holding "UndoSkill" and
        // left inactive; UpdateSkill later puts the fairy's real skills on as many of them as the
        // fairy has.
        int spacing = -115;
        int pTop = -76;

        for (int i = 0; i < 3; i++)
        {
            GameObject skillButton = Instantiate(SkillButton.gameObject);
            skillButton.transform.SetParent(transform);
            skillButton.transform.localPosition = new Vector3(spacing, pTop, 0);
            skillButton.transform.localScale = new Vector3(1f, 1f, 1f);
            SkillsButtons.Add(skillButton.GetComponentInChildren<SkillButton>());
            spacing += 115;
            
            Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get("UndoSkill");

            skillButton.GetComponent<SkillButton>().Initialization(skill, currentIdScreen, new Color(0, 0, 0, 1));
            skillButton.SetActive(false);
        }
    }

    private void UpdateAllFairy()
    {
        if (currentIdScreen != TypeScreen.ALL_VIEWER) return;
        if(Model.Blocked)
        {
            BlickedAllFairy();
            return;
        }

        CharacterButton.gameObject.SetActive(true);

        Image img = CharacterButton.GetComponentInChildren<Image>();
        img.color = new Color(0, 0, 0, 0); 

        // AddFairyAnimation sets fairyLAnimation to the same object it returns, so both parenting
        // calls act on one instance, placed 160 units below the button.
        var fairyAnimationLeft = AddFairyAnimation();

        fairyLAnimation.transform.SetParent(CharacterButton.transform);
        fairyLAnimation.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

        fairyAnimationLeft.transform.SetParent(CharacterButton.transform);
        fairyAnimationLeft.transform.position = new Vector3(CharacterButton.transform.position.x,
                                                            CharacterButton.transform.position.y - 160f, -100);
        NormalScale = fairyLAnimation.transform.localScale;

        if (CharacterName != null)
        {
            CharacterName.text = Model.FairyName == null ? Localization.GetLocalizedString("key_addfairyname") : Utils.ConvertKey(Model.FairyName);
        }
        
        Backlight.gameObject.SetActive(true);
        Backlight.GetComponent<CanvasRenderer>().SetColor(Model.ItemColor);

        // Solar glows only for an unblocked fairy that is active by default, tinted like the
        // backlight with the fairy's item color.
        if (!Model.Blocked && Model.DefaultActive && Solar != null)
        {
            Solar.gameObject.SetActive(true);
            Solar.GetComponent<CanvasRenderer>().SetColor(Model.ItemColor);
        }
    }

    private void BlickedAllFairy()
    {
        if (BlockedButton != null)
        {
            BlockedButton.gameObject.SetActive(true);
            BlockedButton.GetComponent<Image>().sprite = Model.SpriteFaide;
        }
        if (CharacterButton != null)
        {
            CharacterButton.gameObject.SetActive(false);
        }
    }

    private void AllSkillButon()
    {
    }

    private void InitializeDownFairy(Fairy model)
    {
        // Blocked fairies get no buttons here, so UpdateSkill then updates nothing in this mode.
        if (currentIdScreen != TypeScreen.DOWN_VIEWER || model.Blocked) return;

        float pLeft = -68;
        float pTop = -7;

        for (int i = 0; i < model.Skills.Count; i++)
        {
            GameObject skillButton = Instantiate(SkillButton.gameObject);
            skillButton.transform.SetParent(transform);
            // Every button lands on the same spot from SkillPosition; on 16:9 the third button (i
            // == 2) is shrunk to 0.8.
            if (GameGlobals.AspectRatio == AspectRatio.AS_16_9)
            {
                pLeft = SkillPosition[0][1];
                pTop = SkillPosition[1][1];
                skillButton.transform.localScale = new Vector3(1f, 1f, 1f);
                if (i == 2)
                {
                    skillButton.transform.localScale = new Vector3(0.8f,0.8f,0.8f);
                }
            }
            else
            {
                pLeft = SkillPosition[0][0];
                pTop = SkillPosition[1][0];
                skillButton.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            skillButton.transform.localPosition = new Vector3(pLeft, pTop, 0);
            SkillsButtons.Add(skillButton.GetComponentInChildren<SkillButton>());

            Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get(model.Skills[i].name);

            var btn = skillButton.GetComponent<SkillButton>();
            btn.Initialization(skill, currentIdScreen, new Color(0, 0, 0, 1));

            // Each skill's passive flag is switched on and its button is told it is charged as
            // soon as it is built.
            skill.PassiveParameters.IsActivate = true;
            btn.OnSkillCharged();
        }
    }

    private void UpdateDownFairy()
    {
        if (currentIdScreen != TypeScreen.DOWN_VIEWER) return;
        if(Model.Blocked)
        {
            BlickedDownFairy();
            return;
        }

        CharacterButton.gameObject.SetActive(true);

        Image img = CharacterButton.GetComponentInChildren<Image>();
        img.color = new Color(0, 0, 0, 0);

        var fairyAnimation = AddFairyAnimation();

        if (GameGlobals.AspectRatio == AspectRatio.AS_16_9)
        {
            fairyAnimation.transform.SetParent(CharacterButton.transform);
            fairyAnimation.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
            // On 16:9 the offset is in world units from the panel (0.7 left, 0.1 down). Otherwise,
            // it is placed at the button's world position plus 40 and minus 90.
            fairyAnimation.transform.position = new Vector3(transform.position.x - (0.7f),
                transform.position.y - (0.1f), 0);
        }
        else
        {
            fairyAnimation.transform.SetParent(CharacterButton.transform);
            fairyAnimation.transform.localScale = new Vector3(1.2f,1.2f,1.2f);
            fairyAnimation.transform.position = new Vector3(CharacterButton.transform.position.x+40,
                CharacterButton.transform.position.y-90, 0);
        }
        // The z of 100 is set in world space after the aspect-specific placement and does not
        // change x or y.
        fairyLAnimation.transform.position = new Vector3(fairyLAnimation.transform.position.x,fairyLAnimation.transform.position.y, 100);
        NormalScale = fairyLAnimation.transform.localScale;

        if (Model.SpriteSmall != null)
        {
            // Here the mode is always DOWN_VIEWER, so the small sprite is not applied; only the
            // name is set.
            if (CharacterButton.gameObject.activeSelf && currentIdScreen != TypeScreen.DOWN_VIEWER)
                CharacterButton.GetComponent<Image>().sprite = Model.SpriteSmall;

        
                if (CharacterName != null)
                {
                    CharacterName.text = Model.FairyName==null? Localization.GetLocalizedString("key_addfairyname") : Utils.ConvertKey(Model.FairyName);
                }
        }
    }

    private void BlickedDownFairy()
    {
        if (CharacterButton != null)
        {
            CharacterButton.gameObject.SetActive(false);
        }
    }


    private void DownSkillButon()
    {
    }

    private void InitializePeronalFairy(Fairy model)
    {
        if (currentIdScreen != TypeScreen.PERSONAL_VIEWER)
            return;

        // Buttons go down a column at x = 160: y = 270, 20, -230 and so on, 250 units apart.
        int pLeft = 160;
        int pTop = 270;
        for (int i = 0; i < model.Skills.Count; i++)
        {
            GameObject skillButton = Instantiate(SkillButton.gameObject);
            skillButton.transform.SetParent(transform);
            skillButton.transform.localPosition = new Vector3(pLeft, pTop, 0);
            skillButton.transform.localScale = new Vector3(1f, 1f, 1f);
            SkillsButtons.Add(skillButton.GetComponentInChildren<SkillButton>());

            pTop -= 250;

            Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get(model.Skills[i].name);
            // Only blocked skills get Initialization here; the rest are set up by
            // UpdateSkillButton in UpdateSkill.
            if(skill.Blocked)
                skillButton.GetComponent<SkillButton>().Initialization(skill, currentIdScreen, new Color(0, 0, 0, 1));
        }
    }

    private void UpdatePersonalFairy()
    {
        if (currentIdScreen != TypeScreen.PERSONAL_VIEWER)
            return;

        // The first instance becomes DestroebleObjects[0]. It is a black silhouette when the fairy
        // is blocked or in the tutorial, and fully transparent otherwise.
        GameObject fairyAnimation = Instantiate(Resources.Load<GameObject>("fairyanimation/FUI" + Model.name));
        fairyAnimation.name = "Fairy_" + Model.name + Random.Range(0, 10000) + "_animation";
        SkeletonGraphic sAnimation = fairyAnimation.GetComponent<SkeletonGraphic>();
        sAnimation.startingLoop = true;
        sAnimation.startingAnimation = "idle";
        sAnimation.AnimationState.SetAnimation(0, "idle", true);

        sAnimation.transform.SetParent(CharacterButton.transform);
        sAnimation.transform.localScale = new Vector3(2.7f, 2.7f, 2.7f);

        fairyAnimation.transform.SetParent(CharacterButton.transform);
        fairyAnimation.transform.position = new Vector3(CharacterButton.transform.position.x,
            CharacterButton.transform.position.y - 220f, -100);
        DestroebleObjects.Add(fairyAnimation);

        CharacterButton.gameObject.SetActive(true);
        if(!Model.Tutorial)
            sAnimation.color = new Color(0, 0, 0, 0);
        else
            sAnimation.color = new Color(0, 0, 0, 1);

         if(Model.Blocked)
             sAnimation.color = new Color(0, 0, 0, 1);
         else
         {
             // Unblocked fairies get a second instance at the same spot, DestroebleObjects[1],
             // which is what the tutorial hides and PerformNewFairyOpening reveals.
             var fairyAnimationLeft = AddFairyAnimation();

             fairyLAnimation.transform.SetParent(CharacterButton.transform);
             fairyLAnimation.transform.localScale = new Vector3(2.7f, 2.7f, 2.7f);

             fairyAnimationLeft.transform.SetParent(CharacterButton.transform);
             fairyAnimationLeft.transform.position = new Vector3(CharacterButton.transform.position.x,
                                                                 CharacterButton.transform.position.y - 220f, -100);
             NormalScale = fairyLAnimation.transform.localScale;

         }

        if (CharacterName != null && !Model.Blocked)
        {
            CharacterName.text = Model.FairyName == null ? Localization.GetLocalizedString("key_fairyname") : Utils.ConvertKey(Model.FairyName);
        }
        else if (CharacterName != null)
        {
            CharacterName.gameObject.SetActive(false);
        }

        // In the tutorial only the silhouette stays visible until PerformNewFairyOpening turns
        // index 1 back on.
        if (Model.Tutorial && DestroebleObjects.Count > 1)
        {
            DestroebleObjects[1].SetActive(false);
        }
    }

    private void PersonalSkillButon()
    {
    }

    private void InitializeReelFairy()
    {
        if (currentIdScreen != TypeScreen.REEL_VIEWER) return;

        // Three "UndoSkill" placeholder buttons at x = -120, -16 and 88 on y = 0; unlike the all
        // viewer they stay active.
        int spacing = -120;
        int pTop = 0;

        for (int i = 0; i < 3; i++)
        {
            GameObject skillButton = Instantiate(SkillButton.gameObject);
            skillButton.transform.SetParent(transform);
            skillButton.transform.localPosition = new Vector3(spacing, pTop, 0);
            skillButton.transform.localScale = new Vector3(1f, 1f, 1f);
            SkillsButtons.Add(skillButton.GetComponentInChildren<SkillButton>());
            spacing += 104;
            
            Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get("UndoSkill");
            skillButton.GetComponent<SkillButton>().Initialization(skill, currentIdScreen, new Color(0, 0, 0, 1));
        }
    }

    private void UpdateReelnFairy()
    {
        if (currentIdScreen != TypeScreen.REEL_VIEWER) return;

 
        if(Model.Blocked)
        {
            BlickedReelFairy();
            return;
        }        
    }

    private void BlickedReelFairy()
    {
        if (CharacterButton != null)
        {
            CharacterButton.gameObject.SetActive(false);
        }
    }

    private void ReelSkillButon()
    {
    }

    public void DestroyText()
    {
        if (CharacterName != null)
        {
            CharacterName.text = String.Empty;
        }

        if (Description != null)
        {
            Description.text = String.Empty;
        }
    }

    /// <summary>
    /// Destroys each button's own state first, then its object, then the spawned animations. It
    /// clears both the model and the change event before the base class drops the click handler.
    /// </summary>
    public override void Destroy()
    {
        if (SkillsButtons != null)
        {
            foreach (SkillButton skillBtn in SkillsButtons)
            {
                skillBtn.Destroy();
            }
            SkillsButtons.ForEach(Destroy);
            SkillsButtons.Clear();
        }
        SkillsButtons = null;

        if (DestroebleObjects != null)
        {
            DestroebleObjects.ForEach(Destroy);
            DestroebleObjects.Clear();
        }
       
        Model = null;
        OnChangeFairy = null;
        base.Destroy();
    }

    /// <summary>
    /// The character button is hidden even when model is null, in which case nothing else is set
    /// up.
    /// </summary>
    public void Initialization(Fairy model, TypeScreen idScreen, bool lside)
    {
        if (CharacterButton != null) CharacterButton.gameObject.SetActive(false);
        
        if(model == null)
            return;

        Model = model;
        if(FairyOpenEffect != null) FairyOpenEffect.SetActive(false);

        currentIdScreen = idScreen;
        leftSide = lside;

        if (Description != null)
        {
            // Locked-fairy text acts as the default; UpdateSkill replaces it only for unblocked
            // fairies.
            Description.text = Localization.GetLocalizedString("key_fairylockeddescr");
        }

        // The list must exist before the Initialize* steps add to it and before UpdateSkill reads
        // its Count.
        SkillsButtons = new List<SkillButton>();
        InitializeAllFairy();
        InitializeDownFairy(model);
        InitializePeronalFairy(model);
        InitializeReelFairy();

        foreach (SkillButton sk in SkillsButtons)
        {
            sk.OnClickSkill += UsedSkill;
            sk.OnPoweredComplete += HandlerTimeComplete;
        }

        UpdateSkill(Model);
    }

    /// <summary>
    /// Loads the prefab named from Model.name, starts its looping "idle" animation and records it
    /// for later destruction. It relies on UpdateSkill having already created DestroebleObjects.
    /// </summary>
    private GameObject AddFairyAnimation()
    {
       GameObject fairyAnimation = Instantiate(Resources.Load<GameObject>("fairyanimation/FUI" + Model.name));
       fairyAnimation.name = "Fairy_" + Model.name + Random.Range(0, 10000) + "_animation";
       fairyLAnimation = fairyAnimation.GetComponent<SkeletonGraphic>();
       fairyLAnimation.startingLoop = true;
       fairyLAnimation.startingAnimation = "idle";
       fairyLAnimation.AnimationState.SetAnimation(0, "idle", true);

       DestroebleObjects.Add(fairyAnimation);
       return fairyAnimation;
    }

    /// <summary>
    /// Needs the SkillsButtons list from Initialization. Each call destroys the animations from the
    /// previous call before spawning new ones.
    /// </summary>
    public void UpdateSkill(Fairy model)
    {
        Model = model;

        if (DestroebleObjects != null)
        {
            DestroebleObjects.ForEach(Destroy);
            DestroebleObjects.Clear();
        }
        DestroebleObjects = new List<GameObject>();

        if (Solar != null) Solar.gameObject.SetActive(false);
        if (Backlight != null) Backlight.gameObject.SetActive(false);
        if (BlockedButton != null) BlockedButton.gameObject.SetActive(false);
        if (Solar != null) Solar.gameObject.SetActive(false);

        if (Description != null)
        {
            // Blocked fairies keep the locked description from Initialization; an empty
            // description shows the literal placeholder.
            if(!Model.Blocked)
                Description.text = string.IsNullOrEmpty(Model.Description)
                    ? "add discription"
                    : Utils.ConvertKey(Model.Description);
        }

        UpdateAllFairy();
        UpdateDownFairy();
        UpdatePersonalFairy();
        UpdateReelnFairy();

        // Skills are matched to buttons by position, and extra skills beyond the button count are
        // skipped. Example: a fairy with two skills on the three reel buttons updates buttons 0
        // and 1 only, and button 2 keeps "UndoSkill".
        int idx = 0;

        foreach (Skill skl in Model.Skills)
        {
            if (idx < SkillsButtons.Count)
            {
                Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get(skl.Id);
        
                if (skill != null)
                {
                    SkillsButtons[idx].UpdateSkillButton(skill, currentIdScreen, Model.ItemColor);
                }
            }
            idx++;
        }
    }

    public void OnFakeFairy()
    {

    }

    /// <summary>
    /// Any button finishing its recharge rebuilds the whole panel for the current model.
    /// </summary>
    void HandlerTimeComplete(string skill)
    {
        UpdateSkill(Model);
    }
    
    public void PerformNewSkillOpening(Skill skill)
    {
        // Finds the button by comparing its Model with == against the unlocked skill.
        SkillButton skillBtn = SkillsButtons.Find(skillP => skillP.Model == skill);

        if (skillBtn != null)
        {
            skillBtn.PlayUnlockSkillEffect1();
            // OpenSkill runs 0.30 s after the first unlock effect starts, on the found button's
            // skill Id.
            TimeBomb.Create(gameObject, 0.30f, "unlock").OnComplete += (a) =>
            {
                SingletonBehaviour<GameGlobals>.Instance.Skills.OpenSkill(skillBtn.Model.Id);
            };
        }

        // The current fairy switches to a looping "happy" animation whether or not a matching
        // button was found.
        if (fairyLAnimation != null)
        {
            fairyLAnimation.AnimationState.SetAnimation(0, "happy", true);
        }
    }


    public void PerformNewFairyOpening()
    {
        if(FairyOpenEffect!=null)
        {
            FairyOpenEffect.SetActive(true);
            FairyOpenEffect.GetComponent<ParticleSystem>().Play();
        }
        // After one second, index 1 of DestroebleObjects is shown again along with the character
        // button; with one object or fewer, nothing is revealed.
        TimeBomb.Create(gameObject, 1f, "unlock_fairy").OnComplete += (a) =>
        {
            if (DestroebleObjects.Count > 1)
            {
                DestroebleObjects[1].SetActive(true);
                CharacterButton.gameObject.SetActive(true);
                
                Image img = CharacterButton.GetComponentInChildren<Image>();
                img.color = new Color(0, 0, 0, 0);
            }

        };
    }
}
