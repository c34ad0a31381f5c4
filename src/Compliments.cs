/*
 * Chooses which of six ComplimentAnimation messages to show and a random animation style for it.
 * It sets the game-wide MessageShown flag while a message plays, so only one message is on screen
 * at a time. Initialization must run first; it prepares every message and resets the one-shot
 * flags for Agonizing and Finished.
 */
using DG.Tweening;
using UnityEngine;

public class Compliments : MonoBehaviour
{
    public ComplimentAnimation Juicy;
    public ComplimentAnimation Bingo;
    public ComplimentAnimation Unmeciful;
    public ComplimentAnimation Wayout;
    public ComplimentAnimation Agonizing;
    public ComplimentAnimation Finished;

    /// <summary>
    /// Agonizing and Finished play at most once between calls to Initialization.
    /// </summary>
    private bool AgonizingPlayed { get; set; }
    private bool FinishedPlayed { get; set; }

    public enum ComplimentTypes
    {
        Juicy,
        Bingo,
        Unmeciful,
        Wayout,
        Agonizing,
        Finished
    }
    
    public void Initialization()
    {
        Juicy.Initialization();
        Bingo.Initialization();
        Unmeciful.Initialization();
        Wayout.Initialization();
        Agonizing.Initialization();
        Finished.Initialization();
        AgonizingPlayed = false;
        FinishedPlayed = false;
    }

    public bool PlayCompliment(ComplimentTypes type)
    {
        // While another message is up, the request is refused and nothing is animated.
        if (GameGlobals.Instance.MessageShown)
        {
            return false;
        }
        // Range(0, 15) yields 0 to 14: 0 to 4 pick animation1, 5 to 9 pick animation2, and 10 to
        // 14 pick the default, one third each.
        int rnd = UnityEngine.Random.Range(0, 15);
        ComplimentAnimation.AnimationTypes anim = ComplimentAnimation.AnimationTypes.defaultanimation;
        if (rnd < 5)
        {
            anim = ComplimentAnimation.AnimationTypes.animation1;
        }
        else if (rnd < 10)
        {
            anim = ComplimentAnimation.AnimationTypes.animation2;
        }


        Sequence twener = null;
        switch (type)
        {
            case ComplimentTypes.Juicy:
                GameGlobals.Instance.MessageShown = true;
                twener = Juicy.ShowCompliment(anim);
                break;
            case ComplimentTypes.Bingo:
                GameGlobals.Instance.MessageShown = true;
                twener = Bingo.ShowCompliment(anim);
                break;
            case ComplimentTypes.Unmeciful:
                GameGlobals.Instance.MessageShown = true;
                twener = Unmeciful.ShowCompliment(anim);
                break;
            case ComplimentTypes.Wayout:
                GameGlobals.Instance.MessageShown = true;
                twener =  Wayout.ShowCompliment(anim);
                break;
            case ComplimentTypes.Agonizing:
                // A repeat request after the first leaves twener null, so no animation starts.
                if (!AgonizingPlayed)
                { 
                    AgonizingPlayed = true;
                    GameGlobals.Instance.MessageShown = true;
                    twener = Agonizing.ShowCompliment(anim);
                }
                break;
            case ComplimentTypes.Finished:
                if (!FinishedPlayed)
                { 
                    FinishedPlayed = true;
                    GameGlobals.Instance.MessageShown = true;
                    twener = Finished.ShowCompliment(anim);
                }
                break;
        }
        
        // The flag is cleared when the returned last-word sequence is killed, which DOTween does
        // on completion by default; a null sequence attaches nothing.
        twener?.OnKill(() =>
        {
            GameGlobals.Instance.MessageShown = false;
        });
        // True only means the global flag was clear; it is returned even when no animation
        // started.
        return true;
    }
}
