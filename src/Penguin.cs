/*
 * Drives a penguin boss model: an Animation component plays idle, two hit reactions and a knockout
 * chain, and a particle object marks heavy hits. Two clusters of four sprites are built under
 * Head, spin every frame, and appear only after the knockout, when each sprite also turns to face
 * the camera. Destroy stops tweens on the clusters and hides the hit effect.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;
using Farfalla;

/// <summary>
/// Пингвинчик - еще один босс
/// </summary>
public class Penguin : MonoBehaviour
{

    /// <summary>
    /// Анимация пингвинчика
    /// </summary>
    [NonSerialized]
    private Animation _currentAnimation;
    public GameObject HardDamage;
    public GameObject TargetBone;
    public Transform Head;
    private GameObject sparckles1, sparckles2;
    private bool fatality;
    /// <summary>
    /// All eight sprite children from both clusters, so Update can turn each toward the camera.
    /// </summary>
    private List<GameObject> _sparcklesSprites = new List<GameObject>();

    public void Destroy()
    {
        if (sparckles1)
        {
            // Kills tweens targeting the cluster object; the GameObject itself stays in the scene.
            DOTween.Kill(sparckles1, false);
            sparckles1 = null;
        }
        if (sparckles2)
        {
            DOTween.Kill(sparckles2, false);
            sparckles2 = null;
        }
        HardDamage.SetActive(false);
    }
    private void Start()
    {
        _currentAnimation = GetComponent<Animation>();
        _currentAnimation.Play("idle");
        fatality = false;
        HardDamage.SetActive(false);
        // Nothing else builds the sparkles, and Update turns them from the first frame on.
        InitializeSparcles();
    }
    /// <summary>
    /// Создаем звездочки над головой пингвинчика
    /// </summary>
    public void InitializeSparcles()
    {
        // Corners of a square 0.6 wide at height 0.5, one per sprite in each cluster.
        Vector3[] directions = {
            new Vector3(0.3f,0.5f,-0.3f), new Vector3(0.3f,0.5f,0.3f), new Vector3(-0.3f,0.5f,-0.3f), new Vector3(-0.3f,0.5f,0.3f)
        };
        // Indices 0 to 3 go to the first cluster, 4 to 7 to the second.
        Sprite[] sprites =
        {SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.Any().DefaultSprite,SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.Any().DefaultSprite,SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.Any().DefaultSprite,SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.Any().DefaultSprite,
            SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.Any().DefaultSprite,SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.Any().DefaultSprite,SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.Any().DefaultSprite,SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.Any().DefaultSprite,
        };
        sparckles1 = new GameObject();
        sparckles1.name = "sparcle1";
        sparckles1.transform.SetParent(Head);
        sparckles1.transform.localPosition = new Vector3(-5, -10, 0);
        sparckles2 = new GameObject();
        sparckles2.name = "sparcle2";
        sparckles2.transform.SetParent(Head);
        sparckles2.transform.localPosition = new Vector3(-5, 10, 0);
        for (int i = 0; i < 4; i++)
        {
            var sprite_ = new GameObject("GO_sprite1");
            sprite_.transform.SetParent(sparckles1.transform);
            sprite_.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            sprite_.transform.localPosition = directions[i];
            _sparcklesSprites.Add(sprite_);
            var renderer = sprite_.AddComponent<SpriteRenderer>();
            renderer.sprite = sprites[i];
            var sprite2_ = new GameObject("GO_sprite2");
            sprite2_.transform.SetParent(sparckles2.transform);
            sprite2_.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            sprite2_.transform.localPosition = directions[i];
            _sparcklesSprites.Add(sprite2_);
            var renderer2 = sprite2_.AddComponent<SpriteRenderer>();
            renderer2.sprite = sprites[i + 4];
        }
        // The clusters are tilted 20 degrees in opposite ways around z.
        sparckles1.transform.rotation = Quaternion.Euler(sparckles1.transform.rotation.eulerAngles.x, sparckles1.transform.rotation.eulerAngles.y, sparckles1.transform.rotation.eulerAngles.z + 20);
        sparckles2.transform.rotation = Quaternion.Euler(sparckles2.transform.rotation.eulerAngles.x, sparckles2.transform.rotation.eulerAngles.y, sparckles2.transform.rotation.eulerAngles.z - 20);
        sparckles1.SetActive(false);
        sparckles2.SetActive(false);
    }

    private void Update()
    {
        if (fatality)
        {
            foreach (var sprite in _sparcklesSprites)
            {
                // Forward is set to the camera's rotation times Vector3.back, with the camera's
                // up, so each sprite faces the screen whatever the cluster spin.
                sprite.transform.LookAt(sprite.transform.position + Camera.main.transform.rotation * Vector3.back, Camera.main.transform.rotation * Vector3.up);
            }
        }
        // A fixed 8 degrees per frame around local y, opposite per cluster, so speed follows frame
        // rate: 60 fps gives 480 degrees per second.
        sparckles1.transform.Rotate(0, -8, 0);
        sparckles2.transform.Rotate(0, 8, 0);
    }

    /// <summary>
    /// Пингвинчик анимирует боль
    /// </summary>
    public void PlayDamage1()
    {
        // PlayNow cuts the hit clip in at once; idle is queued to follow it.
        _currentAnimation.PlayQueued("hit_01", QueueMode.PlayNow);
        _currentAnimation.PlayQueued("idle");
    }

    /// <summary>
    /// Случайная точка попадания рядом с целевой костью
    /// </summary>
    public Vector3 GetDamageRandomPoint()
    {
        // Assigned as HardDamage's local position, so it lines up with the bone only when both
        // share a parent.
        return TargetBone.transform.localPosition + RandomHelper.UnitVector3() * 45.0f;
    }
    /// <summary>
    /// Пингвинчик анимирует больше боли
    /// </summary>
    public void PlayDamage2()
    {
        _currentAnimation.PlayQueued("hit_02", QueueMode.PlayNow);
        _currentAnimation.PlayQueued("idle");
        HardDamage.SetActive(true);
        HardDamage.transform.localPosition = GetDamageRandomPoint();
        HardDamage.GetComponent<ParticleSystem>().Play();
    }
    /// <summary>
    /// Пингвинчик проиграл и анимируется о том, что проиграл
    /// </summary>
    public void PlayKO()
    {
        // Only the first call runs, so the knockout clips are not queued twice.
        if (fatality)
            return;
        fatality = true;

        _currentAnimation.PlayQueued("hit_03", QueueMode.PlayNow);
        _currentAnimation.PlayQueued("drop");
        _currentAnimation.PlayQueued("fatality");

        // Null checks cover calls after Destroy, which clears both references.
        if (sparckles1 != null)
            sparckles1.SetActive(true);
        if (sparckles2 != null)
            sparckles2.SetActive(true);
    }


}
