/*
 * Runs the options menu: one button toggles a panel of option buttons that fade in over a dimming
 * fade layer and fade back out. The panel also switches sound and music, opens help and support,
 * and handles Facebook login. ClickOptionButton flips openOption on each accepted call, and
 * CloseMenu, the fade layer's click and the Facebook handlers all call it. Each button fade is a
 * DOTween colour tween whose kill callback clears process, so a new toggle is refused until the
 * last fade ends. Sound and music state is read back from the button sprites, which are refreshed
 * from SoundManager volumes on each toggle.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Farfalla;

/// <summary>
/// Панель настройки
/// </summary>
public class OptionSetPanel : AnimatedPanel
{
    /// <summary>
    /// Открывается ли меню с карты мира
    /// </summary>
    public bool mapOption;
    public GameObject MusicButton;
    public GameObject SoundButton;
    public GameObject HelpButton;
    public GameObject FBButton;
    public GameObject SupportButton;
    public GameObject ExitButton;
    public Sprite MusicOn;
    public Sprite MusicOff;
    public Sprite SoundOn;
    public Sprite SoundOff;

    /// <summary>
    /// True while the menu counts as open; flipped at the end of each accepted ClickOptionButton
    /// and forced false by HideOptionButtons.
    /// </summary>
    private bool openOption;
    /// <summary>
    /// Set when a toggle starts and cleared in a fade tween's kill callback; while true
    /// ClickOptionButton returns at once, so rapid clicks cannot stack fades.
    /// </summary>
    private bool process;

    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    /// </summary>
    private void Start()
    {
        MusicButton.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        MusicButton.SetActive(false);

        SoundButton.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        SoundButton.SetActive(false);

        HelpButton.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        HelpButton.SetActive(false);

        FBButton.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        FBButton.SetActive(false);

        SupportButton.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        SupportButton.SetActive(false);

        ExitButton.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        ExitButton.SetActive(false);
    }

    /// <summary>
    /// Устанавливаем меню активным
    /// </summary>
    public void SetActiveOption()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Function on press options button
    /// </summary>
    public void ClickOptionButton()
    {
        // No world map is loaded and the current level has a tutorial, so the menu stays shut
        // during in-level tutorials.
        if (GlobalMapMain.Current == null && GameGlobals.Instance.CurrentLevel.LevelTutorial != null)
            return;

        if (Tutorial.TutorialLock || GameGlobals.Instance.MessageShown || process)
            return;

        // Sprites are synced to the real volumes first, since ChangeSound and ChangeMusic read the
        // on/off state back from these sprites.
        this.UpdateSoundSprite();
        this.UpdateMusicSprite();

        // Opening: buttons fade to alpha 1, the fade layer dims behind this panel, and a click on
        // it calls CloseMenu.
        if (!openOption)
        {
            TransparentButtons(1);
            GameGlobals.Instance.Fade.SetNewFade(gameObject, 0.5f);
            this.BeginShow(0.5f);
            GameGlobals.Instance.Fade.SetClickAction(CloseMenu);
            this.ShowComplete();
            AnalyticsController.Instance.EventUI("Option", string.Empty);
        }
        else
        {
            // Closing: buttons fade to alpha 0 and are deactivated when done, and LockPanel is
            // released so CloseMenu stops acting.
            TransparentButtons();
            GameGlobals.Instance.Fade.QueueFade();
            this.DOHideComplete();
            AnimatedPanel.LockPanel = null;
            GameGlobals.Instance.isDataDirty = true;
        }

        openOption = !openOption;

        process = true;

        gameObject.SetActive(true);
        // A large index moves the panel after its siblings so it draws on top; the fade goes at
        // the index just before it, directly behind the panel.
        transform.SetSiblingIndex(1000);
        GameGlobals.Instance.Fade.transform.SetSiblingIndex(gameObject.transform.GetSiblingIndex() - 1);
    }

    /// <summary>
    /// Делаем видимыми кнопки меню
    /// <param name="alpha"> Прозрачность </param>
    /// </summary>
    private void TransparentButtons(float alpha = 0)
    {
        Debug.Log(SoundManager.Instance.GetVolume(SoundManager.AudioGroup.SFX) + " " + SoundManager.Instance.GetVolume(SoundManager.AudioGroup.Music));
        TransporentButton(MusicButton, alpha);
        TransporentButton(SoundButton, alpha);
        TransporentButton(HelpButton, alpha);
        TransporentButton(SupportButton, alpha);
        // FB fades in when opened from the world map, Exit otherwise, so the other stays hidden as
        // Start left it.
        TransporentButton(mapOption ? FBButton : ExitButton, alpha);
    }

    /// <summary>
    /// Закрываем меню
    /// </summary>
    public void CloseMenu()
    {
        // Acts only while this panel holds LockPanel, which the close branch releases, so a fade
        // click after closing does nothing.
        if (AnimatedPanel.LockPanel != this)
            return;

        // The menu is open here, so this toggle runs the close branch; the next call restarts the
        // fade-out tweens.
        ClickOptionButton();
        TransparentButtons();
    }

    /// <summary>
    /// Прячем кнопки меню
    /// </summary>
    public void HideOptionButtons()
    {
        // Marks the menu closed without touching the fade layer or LockPanel, so the next
        // ClickOptionButton takes the open branch.
        TransparentButtons();
        openOption = false;
    }

    /// <summary>
    /// Плавно меняем прозрачность кнопки меню
    /// </summary>
    /// <param name="object_"> Объект </param>
    /// <param name="alph"> Прозрачность </param>
    private void TransporentButton(GameObject object_, float alph)
    {
        object_.SetActive(true);

        // When fading in, the colour is reset to transparent first so the tween always runs from
        // alpha 0 to 1.
        if (Mathf.Approximately(alph, 1f))
            object_.GetComponent<Image>().color = new Color(1, 1, 1, 0);

        // OnKill runs when the 0.5 s tween completes and is auto-killed, or if it is killed early,
        // so the cleanup runs in both cases.
        object_.GetComponent<Image>().DOColor(new Color(1, 1, 1, alph), 0.5f)
            .OnKill(() =>
                    {
                        if (Mathf.Approximately(alph, 0f))
                        {
                            StopFaidingAnimation(object_);
                            object_.SetActive(false);
                        }
                        else
                        {
                            OnShowComplete(object_);
                        }
                        process = false;
                    })
            .Play();
    }

    /// <summary>
    /// Appear animation Option
    /// </summary>
    /// <param name="object_"> object </param>
    private void OnShowComplete(GameObject object_)
    {
        // Insert returns the sequence, so SetEase sets OutBounce on the whole sequence. X and Y
        // scale to 0.5 over 0.9 s, then from 0.4 s to 0.7, ending at 1.3 s, after which the
        // button's idle animation starts.
        DOTween.Sequence()
            .Append(object_.transform.DOScaleY(0.5f, 0.9f))
            .Insert(0f, object_.transform.DOScaleX(0.5f, 0.9f)).SetEase(Ease.OutBounce)
            .Insert(0.4f, object_.transform.DOScaleY(0.7f, 0.9f))
            .Insert(0.4f, object_.transform.DOScaleX(0.7f, 0.9f)).SetEase(Ease.OutBounce)
            .Play().
            OnKill(() =>
                   {
                       StartFaidingAnimation(object_);
                   });
    }

    /// <summary>
    /// Анимация прозрачности
    /// </summary>
    /// <param name="object_"> объект</param>
    public void StartFaidingAnimation(GameObject object_)
    {
        // Buttons without an AnimationHalfButton component are skipped here and in
        // StopFaidingAnimation.
        AnimationHalfButton animationButtopn = object_.GetComponent<AnimationHalfButton>();
        if (animationButtopn)
        { 
            animationButtopn.FreeAnimationButtonState1();    
        }
    }

    /// <summary>
    /// Стоп проигрывание анимации
    /// </summary>
    /// <param name="object_"> объект </param>
    public void StopFaidingAnimation(GameObject object_)
    {
        AnimationHalfButton animationButtopn = object_.GetComponent<AnimationHalfButton>();
        if (animationButtopn)
        {
            animationButtopn.StopAnimation();
        }
    }

    /// <summary>
    /// Включить/выключить звук
    /// </summary>
    public void ChangeSound()
    {
        // State comes from the sprite: SoundOn gives true, so the sprite becomes SoundOff and SFX
        // volume is set to 0.
        var sound = this.CheckSoundSprite();

        this.UpdateSoundSprite(!sound);

        SoundManager.Instance.SetVolume(SoundManager.AudioGroup.SFX, !sound ? 0.7f : 0);
    }

    /// <summary>
    /// Включить/выключить музыку
    /// </summary>
    public void ChangeMusic()
    {
        var music = this.CheckMusicSprite();

        this.UpdateMusicSprite(!music);

        // Music switches between 0.5 and 0; only this path calls ApplyVolume.
        SoundManager.Instance.SetVolume(SoundManager.AudioGroup.Music, !music ? 0.5f : 0);
        SoundManager.Instance.ApplyVolume();
    }

    /// <summary>
    /// Facebook Login
    /// </summary>
    public void ClickFBButton()
    {
        // Not logged in: the open menu is toggled closed, then Facebook connect starts.
        if (!Integration.Instance.Facebook.IsLoggedIn)
        {
            this.ClickOptionButton();

            if (GameGlobals.Instance.GlobalMap)
            {
                Integration.Instance.Facebook.Connect(
                    () =>
                    {
                        // On the world map a successful connect swaps the map's Facebook button
                        // for the mail button, only if both exist.
                        if (GlobalMapMain.Current.FBbButton != null && GlobalMapMain.Current.MailButton != null)
                        {
                            GlobalMapMain.Current.FBbButton.gameObject.SetActive(false);
                            GlobalMapMain.Current.MailButton.gameObject.SetActive(true);
                        }
                    });
            }
            else
            {
                Integration.Instance.Facebook.Connect(null);
            }
        }
        else
        {
            // Logged in: the menu toggle runs as LogOut's callback.
            Integration.Instance.Facebook.LogOut(this.ClickOptionButton);
        }
    }

    /// <summary>
    /// Click help button
    /// </summary>
    public void ClickHelpButton()
    {
        GameObject window = AnimatedPanel.Load("gui/InfoPanelWin");
        window.transform.SetParent(GameGlobals.Instance.Hud.transform);
        // SetParent keeps the world transform, which alters localScale under the HUD, so scale is
        // reset to 1.
        window.transform.localScale = new Vector3(1, 1, 1);

        var info = window.GetComponent<InfoPanel>();
        info.Show();
    }

    /// <summary>
    /// Включить/выключить кнопки опций
    /// </summary>
    /// <param name="flag">состояние кнопок</param>
    public void EnableButtons(bool flag)
    {
        // FindObjectsOfType returns only active objects, so inactive buttons named OptionsButton
        // keep their state.
        Button[] buttons = GameObject.FindObjectsOfType<Button>();

        foreach (Button button in buttons)
            if (button.gameObject.name.Equals("OptionsButton"))
                button.enabled = flag;
    }

    /// <summary>
    /// Проверка: включены/выключены кнопки опций
    /// </summary>
    /// <returns>состояние кнопок</returns>
    public bool CheckButtonsEnabled()
    {
        Button[] buttons = GameObject.FindObjectsOfType<Button>();

        foreach (Button button in buttons)
            if (button.gameObject.name.Equals("OptionsButton"))
                return button.enabled;

        // No active button named OptionsButton exists; otherwise the first match decides.
        return false;
    }

    /// <summary>
    /// Information about button Suppot
    /// </summary>
    public void ClickSupportButton()
    {
        string msg = Utils.ConvertKey("key_needhelp");

        // The two callbacks each create a new Support, one sending email and one opening the FAQ.
        var notification = GameGlobals.Instance.Notification(msg,
            0,
            NotificationPopUp.FAIRY_HAPPY,
            Utils.ConvertKey("key_e_mail"),
            Utils.ConvertKey("key_button_cancel"),
            Utils.ConvertKey("key_faq"),
            NotificationPopUp.THREE_BUTTONS,
            0.5f,
            () =>
            {
                Debug.Log("EMail");
                Support support = new Support();
                support.EmailUs();
            },
            () =>
            {
                Debug.Log("F.A.Q.");
                Support support = new Support();
                support.openFAQ();
            },
            null,
            false,
            false);
    }

    /// <summary>
    /// Sound sprite state: active
    /// </summary>
    /// <returns>sound</returns>
    private bool CheckSoundSprite()
    {
        return SoundButton.GetComponent<Image>().sprite == SoundOn;
    }

    /// <summary>
    /// Music sprite state: active
    /// </summary>
    /// <returns>music</returns>
    private bool CheckMusicSprite()
    {
        return MusicButton.GetComponent<Image>().sprite == MusicOn;
    }

    /// <summary>
    /// Update sprite sound
    /// </summary>
    /// <param name="active">isActive</param>
    private void UpdateSoundSprite(bool active)
    {
        SoundButton.GetComponent<Image>().sprite = !active ? SoundOff : SoundOn;
    }

    /// <summary>
    /// Update sprite music
    /// </summary>
    /// <param name="active">isActive</param>
    private void UpdateMusicSprite(bool active)
    {
        MusicButton.GetComponent<Image>().sprite = !active ? MusicOff : MusicOn;
    }

    /// <summary>
    /// Update sprite sound
    /// </summary>
    private void UpdateSoundSprite()
    {
        // Any SFX volume above 0 shows the on sprite; exactly 0 shows off.
        this.UpdateSoundSprite(SoundManager.Instance.GetVolume(SoundManager.AudioGroup.SFX) > 0);
    }

    /// <summary>
    /// update sprite music
    /// </summary>
    private void UpdateMusicSprite()
    {
        this.UpdateMusicSprite(SoundManager.Instance.GetVolume(SoundManager.AudioGroup.Music) > 0);
    }
}
