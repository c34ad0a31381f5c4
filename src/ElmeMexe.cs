/*
 * Drives an animated info banner for level start, win and lose. Each public entry point chooses
 * which character images and panels are active and what text to show, then hands off to
 * ShowMessageLine. ShowMessageLine lays out the text, optionally builds monster icons, and returns
 * a DOTween sequence that slides the banner up into view, holds it and slides it out upward. The
 * sequence and the time its exit starts are kept in fields so a click can skip ahead, and the
 * icons built for a run are tracked until the sequence completes or Destroy is called.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ElmeMexe : MonoBehaviour
{
    public Text MessageText;
    public Image PandaImage;
    public Image BossImage;
    public Image FishImage;
    public Image PancakeImage;
    public Image MonsterImage;
    public Image LeftImage;
    public Image RightImage;
    public GameObject MonsterPanel;
    public GameObject FairyPanel;

    private Sequence sequence;
    private float time;
    /// <summary>
    /// Holds the icon objects built for the current banner; it becomes null after cleanup and is
    /// only recreated when icons are built, hence the null checks wherever it is used.
    /// </summary>
    private List<GameObject> DestroyedElmeMexeObjects = new List<GameObject>();

    /// <summary>
    /// Performs the same icon cleanup as the sequence's completion callback but without hiding the
    /// banner; the list is left null afterwards.
    /// </summary>
    public void Destroy()
    {
        if (DestroyedElmeMexeObjects != null)
        {
            DestroyedElmeMexeObjects.ForEach(Destroy);
            DestroyedElmeMexeObjects.Clear();
        }

        DestroyedElmeMexeObjects = null;
    }

    /// <summary>
    /// Определяем сообщение для целей уровня
    /// </summary>
    private string InitTargetMessageAndElements()
    {
        // The level is looked up by the current level's real name, then a second lookup by its
        // Type gives the level whose statistics entry decides whether the completed-level wording
        // is used.
        var level = SingletonBehaviour<GameGlobals>.Instance.StoryLine.FindLevel(SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRealName());
        var origLevel = SingletonBehaviour<GameGlobals>.Instance.StoryLine.FindLevel(level.Type);

        var levelpointstate = SingletonBehaviour<GameGlobals>.Instance.LevelsStatistics[origLevel.Name].State;
        // Both Used and WallPassed count as completed, which switches the first four branches
        // below to their alternate message key.
        var levelCompleted =
            levelpointstate == LevelPoint.LevelPointStates.Used ||
               levelpointstate == LevelPoint.LevelPointStates.WallPassed;

        // Branches are checked in priority order: a destination-element count wins over the
        // Pancake, Panda and boss checks, and only when none apply is the monster message built;
        // every branch but the last shows the fairy panel and hides the monster panel.
        string targetMessage = string.Empty;

        //================================= Если задача уровня очистить
        if (SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.NeedDestinationElementsCount > 0)
        {
            FairyPanel.SetActive(true);
            MonsterPanel.SetActive(false);

            if (levelCompleted)
            {
                targetMessage += Localization.GetLocalizedString("key_tutorial_28_1");
            }
            else
            {
                targetMessage += Localization.GetLocalizedString("key_tutorial_9_1");
            }
        }

        //================================= Панкейки
        else if (level.Type == LevelType.Pancake)
        {
            FairyPanel.SetActive(true);
            MonsterPanel.SetActive(false);

            if (levelCompleted)
            {
                targetMessage += Localization.GetLocalizedString("key_tutorial_28_2");
            }
            else
            {
                targetMessage += Localization.GetLocalizedString("key_tutorial_6_1");
            }
        }

        //================================= Панды
        else if (level.Type == LevelType.Panda)
        {
            FairyPanel.SetActive(true);
            MonsterPanel.SetActive(false);

            if (levelCompleted)
            {
                targetMessage += Localization.GetLocalizedString("key_tutorial_28_3");
            }
            else
            {
                targetMessage += Localization.GetLocalizedString("key_tutorial_26_1");
            }
        }

        //================================= Если основная задача босс
        else if (SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.Addons.Monsters.Active.Any(mst => mst.Range == Monster.MonsterRangeType.Boss))
        {
            // Any boss among the currently active monsters selects this message; queued monsters
            // are not checked here.
            FairyPanel.SetActive(true);
            MonsterPanel.SetActive(false);

            if (levelCompleted)
            {
                targetMessage += Localization.GetLocalizedString("key_somedescr");
            }
            else
            {
                targetMessage += Localization.GetLocalizedString("key_tutorial_15_1");
            }
        }

        //================================= Иначе сообщаем про монстров
        else
        {
            // One monster uses the singular key and more use the plural, so 3 monsters give "
            // <defeat> 3 <monsters>"; the time-limit suffix is added only when there is at least
            // one monster.
            var monsters = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetMonsters();
            if (monsters.Count > 0)
            {
                if (monsters.Count > 1)
                {
                    targetMessage += " " + Localization.GetLocalizedString("key_defeat") + " " + monsters.Count + " " + Localization.GetLocalizedString("key_monsters");
                }
                else
                {
                    targetMessage += " " + Localization.GetLocalizedString("key_defeat") + " " + monsters.Count + " " + Localization.GetLocalizedString("key_monster");
                }

                if (SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.UseTimeLimit)
                {
                    targetMessage += " " + Localization.GetLocalizedString("key_intime");
                }
            }

            // This suffix does not depend on the monster count, so a level with no monsters but a
            // required destroy count still gets text; text in this branch starts with a space.
            if (SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.MustDestroyedElementsCount > 0)
            {
                targetMessage += " " + Localization.GetLocalizedString("key_defeatmonstrintime");
            }

            MonsterPanel.SetActive(true);
            FairyPanel.SetActive(false);
        }

        return targetMessage;
    }

    /// <summary>
    /// Информацинное окошечко при запуске уровня
    /// </summary>
    public Sequence ElmeMexeStart(float time, TypeElmemex type)
    {
        var targetMessage = InitTargetMessageAndElements();

        // Active and queued monsters are combined so the icon row also includes monsters still
        // waiting in the queue.
        var monsters = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.Addons.Monsters.Active.ToList();
        monsters.AddRange(SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.Addons.Monsters.MonstersQueue);

        PandaImage.gameObject.SetActive(false);
        FishImage.gameObject.SetActive(false);
        MonsterImage.gameObject.SetActive(false);
        PancakeImage.gameObject.SetActive(false);
        BossImage.gameObject.SetActive(false);
        LeftImage.gameObject.SetActive(false);
        RightImage.gameObject.SetActive(false);

        return this.ShowMessageLine(monsters, targetMessage, time, false);
    }

    /// <summary>
    /// Информационное окошечко выигрыша, проигрыша
    /// </summary>
    public Sequence ElmeMexeStart(InfistrokSystem istr, TypeElmemex type)
    {
        PandaImage.gameObject.SetActive(false);
        FishImage.gameObject.SetActive(false);
        MonsterImage.gameObject.SetActive(false);
        PancakeImage.gameObject.SetActive(false);
        BossImage.gameObject.SetActive(false);
        LeftImage.gameObject.SetActive(false);
        RightImage.gameObject.SetActive(false);
        FairyPanel.SetActive(false);

        // These defaults apply when type matches none of Start, Win or Lose: no sprite, left side,
        // empty text and a 5 second hold.
        Sprite sprite = null;
        CharacterSide chsideset = CharacterSide.Left;
        string Description = string.Empty;
        float mVisibleTime = 5.0f;

        if (type == TypeElmemex.Start)
        {
            if (istr.SCharacterSprite != null)
            {
                sprite = istr.SCharacterSprite;
            }
            chsideset = istr.SSide;
            Description = istr.SDescription;
            mVisibleTime = istr.SMaxVisibleTime;
        }
        else if (type == TypeElmemex.Win)
        {
            if (istr.WCharacterSprite != null)
            {
                sprite = istr.WCharacterSprite;
            }
            chsideset = istr.WSide;
            Description = istr.WDescription;
            mVisibleTime = istr.WMaxVisibleTime;
        }
        else if (type == TypeElmemex.Lose)
        {
            if (istr.LCharacterSprite != null)
            {
                sprite = istr.LCharacterSprite;
            }
            chsideset = istr.LSide;
            Description = istr.LDescription;
            mVisibleTime = istr.LMaxVisibleTime;
        }

        // The sprite appears on the side chosen by the selected S, W or L fields; without a sprite
        // both side images stay hidden.
        if (sprite != null)
        {
            if (chsideset == CharacterSide.Left)
            {
                LeftImage.gameObject.SetActive(true);
                LeftImage.sprite = sprite;
            }
            else if (chsideset == CharacterSide.Right)
            {
                RightImage.gameObject.SetActive(true);
                RightImage.sprite = sprite;
            }
        }

        // General entries reroute to the shared banners: the lose banner keeps any side image
        // shown above, while ElmeMexeFairy hides every image including it. Description is a
        // localization key, and an empty one passes an empty message instead of being looked up.
        if (istr.General && type == TypeElmemex.Lose)
        {
            return ElmeMexeLose(Description != string.Empty ? Localization.GetLocalizedString(Description) : string.Empty, mVisibleTime);
        }

        if (istr.General && type == TypeElmemex.Win)
        {
            return ElmeMexeFairy(Description != string.Empty ? Localization.GetLocalizedString(Description) : string.Empty, mVisibleTime, true);
        }

        return ShowMessageLine(null, Description != string.Empty ? Localization.GetLocalizedString(Description) : string.Empty, mVisibleTime);
    }

    /// <summary>
    /// Информационное окошечко проигрыша
    /// </summary>
    public Sequence ElmeMexeLose(string message, float pause = 0)
    {
        // Only the image matching the level type is switched on and the others are left as they
        // were, so callers hide them first, as the InfistrokSystem overload does; a level type
        // with no match shows no image.
        FairyPanel.SetActive(false);
        var level = SingletonBehaviour<GameGlobals>.Instance.StoryLine.FindLevel(SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.GetRealName());
        if (level.Type == LevelType.Boss)
        {
            BossImage.gameObject.SetActive(true);
        }
        else if (level.Type == LevelType.Panda)
        {
            PandaImage.gameObject.SetActive(true);
        }
        else if (level.Type == LevelType.Normal)
        {
            MonsterImage.gameObject.SetActive(true);
        }
        else if (level.Type == LevelType.Fish)
        {
            FishImage.gameObject.SetActive(true);
        }
        else if (level.Type == LevelType.Pancake)
        {
            PancakeImage.gameObject.SetActive(true);
        }

        return ShowMessageLine(null, message, pause);
    }

    /// <summary>
    /// Информационное окошечко выигрыша
    /// </summary>
    public Sequence ElmeMexeFairy(string message, float pause = 0, bool win = false)
    {
        PandaImage.gameObject.SetActive(false);
        FishImage.gameObject.SetActive(false);
        MonsterImage.gameObject.SetActive(false);
        PancakeImage.gameObject.SetActive(false);
        BossImage.gameObject.SetActive(false);
        LeftImage.gameObject.SetActive(false);
        RightImage.gameObject.SetActive(false);
        FairyPanel.SetActive(true);

        return ShowMessageLine(null, message, pause, win);
    }

    private Sequence ShowMessageLine(List<Monster> monsters, string message, float pause = 0, bool Win = false)
    {
        SingletonBehaviour<GameGlobals>.Instance.MessageShown = true;

        this.gameObject.SetActive(true);
        this.transform.localPosition = new Vector3(0, -1000.0f, 0);

        var spawnparticles = this.GetComponentsInChildren<ParticleSystem>().ToList();

        // A win banner enables every child particle system; other banners enable them all and then
        // switch the one named infoWinIdle back off.
        if (Win)
        {
            spawnparticles.ForEach(ps => ps.gameObject.SetActive(true));
        }
        else
        {
            spawnparticles.ForEach(ps => ps.gameObject.SetActive(true));
            var infoWinIdle = spawnparticles.FirstOrDefault(ps => ps.name == "infoWinIdle");
            if (infoWinIdle != null)
            {
                infoWinIdle.gameObject.SetActive(false);
            }
        }

        // Literal backslash-n pairs in the text become real line breaks before Utils.ConvertKey
        // processes it, so message must not be null.
        MessageText.text = Utils.ConvertKey(message.Replace("\\n", "\n"));

        // Icons are built only when a monster list is passed, which only the level-start overload
        // does, and the monster panel is active, which only the monster branch of
        // InitTargetMessageAndElements sets.
        if (monsters != null && MonsterPanel.activeSelf)
        {
            DestroyedElmeMexeObjects = new List<GameObject>();
            var addedmonsters = new List<string>();
            var iconLimit = 6;

            foreach (var monster in monsters)
            {
                // && binds before ||: with more than six monsters an icon already shown is
                // skipped, and once more than six icons exist no more are added, so 10 monsters of
                // 3 kinds give 3 icons while 4 monsters of one kind give 4 identical icons.
                if (monsters.Count > iconLimit && addedmonsters.Any(ms => ms == monster.Icon.name) || addedmonsters.Count > iconLimit)
                {
                    continue;
                }

                // Each icon is a new GameObject under MonsterPanel, scaled by 1.5, offset 50 above
                // and below its anchors, and recorded for destruction when the banner finishes.
                var gimage = new GameObject();
                gimage.name = "monster_" + monster.name + "_icon";
                gimage.transform.SetParent(MonsterPanel.transform);
                gimage.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                var img = gimage.AddComponent<Image>();
                img.transform.SetParent(gimage.transform);
                gimage.GetComponent<RectTransform>().offsetMax = new Vector2(0, 50);
                gimage.GetComponent<RectTransform>().offsetMin = new Vector2(0, -50);
                img.sprite = monster.Icon;
                DestroyedElmeMexeObjects.Add(gimage);
                addedmonsters.Add(monster.Icon.name);
            }
        }

        // The monster panel shifts 130 to the right when the fairy panel is shown and is centred
        // otherwise.
        MonsterPanel.transform.localPosition = new Vector3(FairyPanel.activeSelf ? 130 : 0, 67, 0);

        // Text moves 130 right when the fairy panel or the panda or left image is visible, 130
        // left for the monster, fish, pancake or right image, and stays centred otherwise; the
        // first group is tested first, and a boss image lowers the text by 40.
        float ImageOffset = 0;
        if (FairyPanel.activeSelf || PandaImage.gameObject.activeSelf || LeftImage.gameObject.activeSelf)
        {
            ImageOffset = 130.0f;
        }
        else if (MonsterImage.gameObject.activeSelf || FishImage.gameObject.activeSelf || PancakeImage.gameObject.activeSelf || RightImage.gameObject.activeSelf)
        {
            ImageOffset = -130;
        }

        MessageText.transform.localPosition = new Vector3(ImageOffset, BossImage.gameObject.activeSelf ? -40 : 0, 0);

        sequence = DOTween.Sequence();
        // time marks when the exit starts: with pause 5 the banner slides in from 0 to 0.7 s,
        // holds, starts leaving at 6 s and is gone at 6.7 s.
        time = 1f + pause;
        sequence.Append(transform.DOLocalMove(new Vector3(0, 0, 0), 0.7f, false).SetEase(Ease.OutBack, 1.2f, 0.5f))
            .Insert(time, transform.DOLocalMove(new Vector3(0, 1000.0f, 0), 0.7f, false).SetEase(Ease.InBack, 0.7f, 0.5f)).
            OnComplete(() =>
            {
                sequence = null;
                transform.localPosition = new Vector3(0, -1000.0f, 0);

                if (DestroyedElmeMexeObjects != null)
                {
                    DestroyedElmeMexeObjects.ForEach(Destroy);
                    DestroyedElmeMexeObjects.Clear();
                }
                DestroyedElmeMexeObjects = null;

                MonsterPanel.SetActive(false);
                this.gameObject.SetActive(false);
            });

        SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundInfoSnowTale, false, 1f);
        return sequence.Play();
    }

    /// <summary>
    /// A click before the exit time jumps the sequence to that time and lets it keep playing, so
    /// the banner leaves at once; clicks during the exit or with no sequence do nothing.
    /// </summary>
    private void OnMouseUpAsButton()
    {
        if (sequence == null || !(sequence.fullPosition < time))
        {
            return;
        }

        sequence.Goto(time, true);
    }
}
