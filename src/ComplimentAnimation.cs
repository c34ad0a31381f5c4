/*
 * Plays a short on-screen message whose words fly in, hold, and fly out. Initialization records
 * each word's resting pose (local scale, world position and local rotation) while the object is
 * briefly active. ShowCompliment then picks one of three routines. Each routine snaps every word
 * to a start pose and starts one DOTween sequence per word, staggered in time, that tweens the
 * word back to its recorded pose and then away. The animated flag and the object's active state
 * are set when a routine starts and cleared only when the last word's sequence completes.
 * Initialization must run before ShowCompliment, because the sequences index the recorded lists.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ComplimentAnimation : MonoBehaviour
{
    /// <summary>
    /// Words animated as one message; index i in the three pose lists below matches index i here.
    /// </summary>
    public List<Text> WordList;
    private List<Vector3> DefaultScaleWords;
    private List<Vector3> DefaultPositionWords;
    private List<Quaternion> DefaultRotation;
    /// <summary>
    /// Set by each routine and cleared by the last word's OnComplete; while it is true,
    /// ShowCompliment refuses a new message.
    /// </summary>
    private bool animated;

    public enum AnimationTypes
    {
        defaultanimation,
        animation1,
        animation2
    }

    public void Initialization()
    {
        // The object is switched on only while the poses are read, and stays hidden afterwards
        // until a message plays.
        gameObject.SetActive(true);
        DefaultPositionWords = new List<Vector3>();
        DefaultScaleWords = new List<Vector3>();
        DefaultRotation = new List<Quaternion>();
        if (WordList != null && WordList.Count > 0)
        {
            foreach (var text in WordList)
            {
                DefaultScaleWords.Add(text.transform.localScale);
                DefaultPositionWords.Add(text.transform.position);
                DefaultRotation.Add(text.transform.localRotation);
            }
        }
        gameObject.SetActive(false);
    }

    public Sequence ShowCompliment(AnimationTypes idAnimation)
    {
        if (WordList == null || WordList.Count == 0)
        {
            return null;
        }

        // Returning null leaves the running message untouched, and the caller gets no sequence to
        // attach callbacks to.
        if (animated)
        {
            return null;
        }

        gameObject.SetActive(true);

        switch (idAnimation)
        {
            case AnimationTypes.animation1:
                return Animation1();
            case AnimationTypes.animation2:
                return Animation2();
            default:
                // Any value other than animation1 or animation2, including defaultanimation, uses
                // the default routine.
                return DefaultAnimation();
        }
    }
    private Sequence DefaultAnimation()
    {
        animated = true;

        foreach (var text in WordList)
        {
            text.transform.position = Vector3.zero;
            text.transform.localScale = Vector3.zero;
            text.transform.localRotation = new Quaternion(0, 0, 0, 0);
        }

        // Each word starts 0.05 s after the previous one, and the first starts after 0.1 s; with
        // three words the delays are 0.1, 0.15 and 0.2 s.
        float OffsetTime = 0.05f;
        float offset = 0.1f;

        // Every word but the last is started here, and its sequence is not kept; it runs on its
        // own.
        for (int i = 0; i < WordList.Count - 1; i++)
        {
            StartDefaultAnimation(i, offset);
            offset += OffsetTime;
        }

        // The last word's sequence is built after the loop with the largest delay (0.2 s for three
        // words). It is the last to finish, so the caller's OnKill runs after every word has moved.
        return StartDefaultAnimation(WordList.Count - 1, offset);
    }
    private Sequence StartDefaultAnimation(int i, float delay)
    {
        float diration = 0.25f;
        float beginDiration = 0.9f;

        DOTween.Kill(WordList[i]);
        Sequence wordSeeq = DOTween.Sequence();

        // Range with int bounds excludes the maximum, so this is 1 to 9. Values 6 to 9 send the
        // word up-right with a 180 degree turn, and 1 to 5 send it down-left with -180. Each word
        // draws its own value.
        int firstRandom = UnityEngine.Random.Range(1, 10);

        // Per word, from 0 to 0.9 s it rotates, scales and bounces back to its recorded pose. It
        // holds until 1.4 s, then flies out over 0.25 s, so the sequence ends 1.65 s after its
        // delay.
        return wordSeeq.Append(WordList[i].transform.DORotate(DefaultRotation[i].eulerAngles, beginDiration).SetEase(Ease.Unset))
            .Insert(0f, WordList[i].transform.DOScale(DefaultScaleWords[i], beginDiration).SetEase(Ease.OutBounce))
            .Insert(0f, WordList[i].transform.DOMove(DefaultPositionWords[i], beginDiration).SetEase(Ease.OutBounce))

            .Insert(1.4f, WordList[i].transform.DORotate(new Vector3(0f, 0f, firstRandom > 5 ? 180f : -180f), diration).SetEase(Ease.InSine))
            .Insert(1.4f, WordList[i].transform.DOMove(new Vector3(firstRandom > 5 ? 4f : -4f, firstRandom > 5 ? 4f : -4f, 0f), diration).SetEase(Ease.InSine))
            .OnComplete(() =>
            {
                // Only the last word's completion ends the message. It clears the busy flag and hides
                // the object so the next ShowCompliment is accepted.
                if (i == WordList.Count - 1)
                {
                    animated = false;
                    gameObject.SetActive(false);
                }
            }).SetDelay(delay).Play();
    }
    private Sequence Animation1()
    {
        animated = true;

        foreach (var text in WordList)
        {
            // Words start below their recorded positions at y = -6 with zero scale, then rise into
            // place.
            text.transform.position = new Vector3(0f, -6f, 0f);
            text.transform.localScale = Vector3.zero;
            text.transform.localRotation = new Quaternion(0, 0, 0, 0);
        }

        float OffsetTime = 0.05f;
        float offset = 0.1f;

        for (int i = 0; i < WordList.Count - 1; i++)
        {
            StartAnimation1(i, offset);
            offset += OffsetTime;
        }

        return StartAnimation1(WordList.Count - 1, offset);
    }
    private Sequence StartAnimation1(int i, float delay)
    {
        float diration = 0.25f;
        float beginDiration = 0.9f;

        
        DOTween.Kill(WordList[i]);
        Sequence wordSeeq = DOTween.Sequence();
       
        // Same entrance as the default routine, but the hold ends at 1.3 s and every word leaves
        // straight up to (0, 6, 0) with a 180 degree turn, ending 1.55 s after its delay.
        return wordSeeq.Append(WordList[i].transform.DORotate(DefaultRotation[i].eulerAngles, beginDiration).SetEase(Ease.Unset))
            .Insert(0f, WordList[i].transform.DOScale(DefaultScaleWords[i], beginDiration).SetEase(Ease.OutBounce))
            .Insert(0f, WordList[i].transform.DOMove(DefaultPositionWords[i], beginDiration).SetEase(Ease.OutBounce))

            .Insert(1.3f, WordList[i].transform.DORotate(new Vector3(0f, 0f, 180f), diration).SetEase(Ease.InSine))
            .Insert(1.3f, WordList[i].transform.DOMove(new Vector3(0f, 6f, 0f), diration).SetEase(Ease.InSine))
            .OnComplete(() =>
            {
                if (i == WordList.Count - 1)
                {
                    animated = false;
                    gameObject.SetActive(false);
                }
            }).SetDelay(delay).Play();
    }

    private Sequence Animation2()
    {
        animated = true;

        foreach (var text in WordList)
        {
            // Words start at half size at x = -5, to the left of the path they then take.
            text.transform.position = new Vector3(-5f, 0f, 0f);
            text.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            text.transform.localRotation = new Quaternion(0, 0, 0, 0);
        }

        float OffsetTime = 0.05f;
        float offset = 0.1f;

        for (int i = 0; i < WordList.Count - 1; i++)
        {
            StartAnimation2(i, offset);
            offset += OffsetTime;
        }

        return StartAnimation2(WordList.Count - 1, offset);
    }
    private Sequence StartAnimation2(int i, float delay)
    {
        float diration = 0.5f;
        float beginDiration = 0.9f;


        DOTween.Kill(WordList[i]);
        Sequence wordSeeq = DOTween.Sequence();
        // Per word, from 0 to 0.5 s it spins and slides to (2, 0, 0), and from 0.5 to 1.4 s it
        // bounces back to its recorded pose. At 1.8 s it spins and slides out to (6, 0, 0) over
        // 0.5 s, ending 2.3 s after its delay.
        return wordSeeq.Append(WordList[i].transform.DORotate(new Vector3(0f, 0f, 180f), diration).SetEase(Ease.InSine))
            .Insert(0f, WordList[i].transform.DOMove(new Vector3(2f, 0f, 0f), diration).SetEase(Ease.InSine))

            .Insert(0.5f, WordList[i].transform.DORotate(DefaultRotation[i].eulerAngles, beginDiration).SetEase(Ease.Unset))
            .Insert(0.5f, WordList[i].transform.DOScale(DefaultScaleWords[i], beginDiration).SetEase(Ease.OutBounce))
            .Insert(0.5f, WordList[i].transform.DOMove(DefaultPositionWords[i], beginDiration).SetEase(Ease.OutBounce))

            .Insert(1.8f, WordList[i].transform.DORotate(new Vector3(0f, 0f, 180f), diration).SetEase(Ease.InSine))
            .Insert(1.8f, WordList[i].transform.DOMove(new Vector3(6f, 0f, 0f), diration).SetEase(Ease.InSine))
            .OnComplete(() =>
            {
                if (i == WordList.Count - 1)
                {
                    animated = false;
                    gameObject.SetActive(false);
                }
            }).SetDelay(delay).Play();
    }
}
