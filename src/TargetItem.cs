/*
 * Displays one level target's sprite and count, either in the scene with the glass overlay or in
 * the briefing without it. TargetEffect and TargetFinalEffects spawn a star particle at the item
 * and, once its auto-destruct component reports completion, pulse the count text. The final effect
 * then shrinks the count and pops in the check mark. Twinning is set while a pulse runs and
 * cleared when its tween is killed.
 */
using DG.Tweening;
using Zenrevik;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Отображение количества целевых предметов для уровня
/// </summary>
public class TargetItem : MonoBehaviour
{
    public int Id;

    public GameObject Item;
    public GameObject UpGlass;
    public GameObject Check;

    public Text Count;

    public bool Finish;
    public bool IsGroup;

    public bool Twinning;
    public int CurrentCount;

    public GameObject TargetStar;

    public void InitForScene(Sprite sprite, string count)
    {
        Item.SetActive(true);
        UpGlass.SetActive(true);
        Check.SetActive(false);
        if (sprite != null)
            Item.GetComponent<Image>().sprite = sprite;
        Count.text = count;
    }

    public void InitForBreaf(Sprite sprite, string count)
    {
        Item.SetActive(true);
        UpGlass.SetActive(false);
        Check.SetActive(false);
        if (sprite != null)
            Item.GetComponent<Image>().sprite = sprite;
        Count.text = count;
    }

    public void UpdateCount(int count)
    {
        // Invariant culture keeps digit formatting independent of device locale.
        Count.text = count.ToString(CultureInfo.InvariantCulture);
    }

    public void TargetEffect()
    {
        if (TargetStar != null)
        {
            var particle = Utils.SpawnParticle(TargetStar, Item.transform.position);
            ParticlesAutoDestruct pad = particle.GetComponent<ParticlesAutoDestruct>();
            // Without an auto-destruct component on the particle, no pulse follows.
            if (pad != null)
                pad.OnComplete += delegate(GameObject a)
                {

                    // Twinning blocks overlapping pulses, so hits that land while a pulse runs add
                    // no further scale-up.
                    if (!Twinning)
                    {
                        Twinning = true;
                        // Grows each axis by 0.1 over half a second and yoyos back across two
                        // loops, returning the text to its starting scale.
                        Count.transform.DOScale(new Vector3(Count.transform.localScale.x+0.1f, Count.transform.localScale.y+0.1f, Count.transform.localScale.z+0.1f), 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Unset).Play().OnKill(delegate()
                        {
                            Twinning = false;
                        });
                    }
                };
        }
    }

    public void TargetFinalEffects()
    {
        if (TargetStar != null)
        {
            var particle = Utils.SpawnParticle(TargetStar, Item.transform.position);
            ParticlesAutoDestruct pad = particle.GetComponent<ParticlesAutoDestruct>();
            if (TargetStar != null && pad != null)
                pad.OnComplete += delegate(GameObject a)
                {
                    // Unlike TargetEffect, this pulse starts even if one is already active.
                    Twinning = true;
                    Count.transform.DOScale(new Vector3(Count.transform.localScale.x + 0.1f, Count.transform.localScale.y + 0.1f, Count.transform.localScale.z + 0.1f), 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Unset).Play().OnKill(delegate()
                    {
                        // The check's scale is saved before zeroing so it can bounce back up to
                        // that size.
                        Vector3 s = Check.transform.localScale;
                        Check.SetActive(true);
                        Check.transform.localScale = Vector3.zero;

                        Count.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutCubic).Play();
                        Check.transform.DOScale(s, 0.5f).SetEase(Ease.OutBounce).Play().OnKill(delegate()
                        {
                            Twinning = false;
                        });

                    });
                };
        }
    }
}
