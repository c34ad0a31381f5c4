/*
 * Runs a shell-game reward window: rewards are briefly shown above chests, hidden, the chests are
 * shuffled several rounds, and the player taps one to receive the reward paired with it. Update
 * waits for GameGlobals, then CreateChests and GenerateSkillRewards start a coroutine chain:
 * ShowReward, ShuffleRewards, repeated ShuffleChests, and finally touch subscription. A touch
 * leads through OnChestTouch and OnSelectChest to ApplyReward, which runs a per-item handler and
 * then CloseWindow. The chests and drop lists are paired by index, and since shuffling only moves
 * objects and never reorders the list, drop[i] always belongs to chests[i] wherever it ends up.
 */
using RewardSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RewardSystem
{
    public class Thimblerig : ManagedWindow<INoModel>
    {
        [SerializeField] private string chestPrefab;
        /// <summary>
        /// Number of chests instantiated per CreateChests call; layout writes exactly three slots,
        /// so at least three must load.
        /// </summary>
        [SerializeField] private int loadChests;
        [SerializeField] private Image lightImage;
        /// <summary>
        /// Completed shuffle rounds, compared against maxShuffle; it is never reset here, so a
        /// serialized non-zero value shortens the game.
        /// </summary>
        [SerializeField] private int shuffleCount;
        /// <summary>
        /// Becomes true only after a reward handler has run, which is what lets OnMouseDown close
        /// the window early.
        /// </summary>
        [SerializeField] private bool applyReward = false;
        [SerializeField] private Text Description;
        [SerializeField] private string idle = "idle", open = "open";
        [SerializeField] private List<GameObject> chests = new List<GameObject>();
        [SerializeField] private List<ItemReward> pool = new List<ItemReward>();
        [SerializeField] private List<ItemReward> drop = new List<ItemReward>();
        [SerializeField] private bool loadChestPrefabs = true;
        /// <summary>
        /// Slot layout: center chest at center, the other two at ±delta.x and +delta.y with z -100;
        /// with the defaults they sit at (250,100,-100) and (-250,100,-100).
        /// </summary>
        [SerializeField] private Vector3 center = new Vector3(0, -150, -150), delta = new Vector3(250, 250);
        /// <summary>
        /// Multiplies the 0.8/0.7 slot scales; ShowReward divides it back out, and OnChestTouch
        /// finds the center chest by its 0.8×scaleFactor scale.
        /// </summary>
        [SerializeField] private float scaleFactor = 1000f;
        [SerializeField] private float rewardShowDelay = 1f;
        [SerializeField] private int maxShuffle = 3;
        [SerializeField] private float swapTime = 0.3f;

        private TakeRewardEvent onTakeVideoReward;

        public GameObject AnimationPlace;
        public GameObject chistRay;
        /// <summary>
        /// Fallback size until Start reads the real rect; used for the collider and for
        /// corner-relative animation targets.
        /// </summary>
        private Vector3 winSize = new Vector2(768, 1024);

        public List<ItemReward> Pool { get { return pool; } }
        public TakeRewardEvent OnTakeVideoReward { set { onTakeVideoReward = value; } }

        /// <summary>
        /// Stretches the window over its parent and sizes the collider to match, so OnMouseDown
        /// receives clicks anywhere in the window.
        /// </summary>
        private void Start()
        {
            RectTransform rt = GetComponent<RectTransform>();
            Description.gameObject.SetActive(false);
            if (rt != null)
            {
                rt.offsetMax = Vector2.zero;
                rt.offsetMin = Vector2.zero;
                winSize = rt.rect.size;
            }

            BoxCollider2D bc2d = GetComponent<BoxCollider2D>();
            if (bc2d != null)
            {
                bc2d.size = winSize;
            }

            pool.ForEach(o => o.transform.SetParent(this.transform));
        }

        public override void Update()
        {
            base.Update();
            // Setup is deferred until GameGlobals exists; the flag is cleared first so chests and
            // rewards are created exactly once.
            if (loadChestPrefabs)
            {
                GameGlobals g = GameGlobals.Instance;
                if (g != null)
                {
                    loadChestPrefabs = false;
                    CreateChests();
                    GenerateSkillRewards();
                }
            }
        }

        /// <summary>
        /// Appends loaded chests to the list, skipping any failed load, then places the first three
        /// into the slot layout; the first entry gets the larger center scale.
        /// </summary>
        private void CreateChests()
        {
            for (int i = 0; i < loadChests; i++)
            {
                var reward = LoadReward(chestPrefab);
                if (reward != null)
                {
                    chests.Add(reward);
                }
            }

            Vector3[] position = new Vector3[] { center, new Vector3(center.x + delta.x, center.y + delta.y, -100), new Vector3(center.x - delta.x, center.y + delta.y, -100) };
            float[] scale = new float[] { 0.8f, 0.7f, 0.7f };
            for (int i = 0; i < position.Length; i++)
            {
                chests[i].transform.localPosition = position[i];
                chests[i].transform.localScale = new Vector3(scale[i], scale[i], scale[i]) * scaleFactor;
            }
        }

        /// <summary>
        /// Sorts the pool by Drop ascending; because OrderBy is stable, rewards with equal Drop
        /// keep the prior random order, so ties are picked randomly. The first chests.Count rewards
        /// are paired by index with the chests, each chest opens, and its reward appears after 0.5
        /// seconds.
        /// </summary>
        private void GenerateSkillRewards()
        {
            var rnd = new System.Random();

            // Previous drops are hidden and forgotten so a rerun starts from an empty pairing.
            drop.ForEach(o => o.gameObject.SetActive(false));
            drop.Clear();
            var d = pool.OrderBy(a => rnd.Next()).OrderBy(a => a.Drop);
            var j = 0;
            foreach (var a in d)
            {
                if (j >= chests.Count())
                {
                    break;
                }
                else
                {
                    drop.Add(a);
                    ShowChestAnimation(open, chests[j]);
                    StartCoroutine(ShowReward(a.gameObject, chests[j]));
                    j++;
                }
            }
            StartCoroutine(ShuffleRewards());
        }

        /// <summary>
        /// Places the reward above the chest by 1.5 times its unscaled size, with z -1 to draw in
        /// front; the center chest at 0.8×scaleFactor gives scale 0.8, so 1.2 units up.
        /// </summary>
        private IEnumerator ShowReward(GameObject item, GameObject chest)
        {
            yield return new WaitForSeconds(0.5f);

            item.SetActive(true);
            var scale = chest.transform.localScale / scaleFactor;
            item.transform.position = chest.transform.position + new Vector3(0, 1.5f * scale.y, -1);
            item.transform.localScale = scale;
        }

        /// <summary>
        /// After rewardShowDelay, hides the rewards and replaces the open chests with fresh closed
        /// ones in the slot layout before the shuffling starts.
        /// </summary>
        private IEnumerator ShuffleRewards()
        {
            yield return new WaitForSeconds(rewardShowDelay);
            foreach (var a in drop)
            {
                a.gameObject.SetActive(false);
            }

            foreach (var chest in chests)
            {
                GameObject.Destroy(chest);
            }
            chests.Clear();
            CreateChests();
            StartCoroutine(ShuffleChests());
        }

        /// <summary>
        /// Move and scale use the same duration and ease so a chest arrives at its new slot with
        /// that slot's size.
        /// </summary>
        private void MoveChest(GameObject chest, Vector3 position, Vector3 scale)
        {
            var animMove = chest.transform.DOMove(position, swapTime);
            animMove.SetEase(Ease.InOutQuad);
            animMove.Play();
            var animScale = chest.transform.DOScale(scale, swapTime);
            animScale.SetEase(Ease.InOutQuad);
            animScale.Play();
        }

        /// <summary>
        /// Each round waits 1.5×swapTime so the previous round's tweens have finished before
        /// positions are read again.
        /// </summary>
        private IEnumerator ShuffleChests()
        {
            yield return new WaitForSeconds(swapTime * 1.5f);
            System.Random rnd = new System.Random();
            var select = chests.Select(o => o.transform).ToArray();
            var transforms = new List<Transform>();
            Transform[] shuffle;
            // Redraws random permutations until no chest stays in place (a derangement); with
            // three chests only 2 of the 6 orders qualify, so about three draws are needed on
            // average.
            do
            {
                transforms.Clear();
                shuffle = select.OrderBy(o => rnd.Next()).ToArray();
                for (var i = 0; i < shuffle.Count(); i++)
                {
                    if (shuffle[i] != select[i])
                    {
                        transforms.Add(shuffle[i]);
                    }
                }
            } while (transforms.Count < chests.Count);

            var k = 0;

            // Chest k tweens to the position and scale that shuffle[k] had, and the list order
            // stays untouched, preserving the drop pairing.
            foreach (var t in transforms)
            {
                MoveChest(chests[k++], t.position, t.localScale);
            }

            shuffleCount++;
            // Touch input is enabled only after the last round; earlier rounds chain by starting
            // this coroutine again.
            if (shuffleCount >= maxShuffle)
            {
                foreach (var chest in chests)
                {
                    var handler = chest.GetComponent<TouchHandler>();
                    if (handler != null)
                    {
                        handler.onTouchDown += OnChestTouch;
                    }
                }
            }
            else
            {
                StartCoroutine(ShuffleChests());
            }
        }

        /// <summary>
        /// Plays the named clip, stopping any others, and sets the Animation's default clip to
        /// ping-pong.
        /// </summary>
        private void ShowChestAnimation(string anim, GameObject chest)
        {
            var chestAnimation = chest.GetComponentInChildren<Animation>();
            if (chestAnimation != null)
            {
                chestAnimation.Play(anim, PlayMode.StopAll);
                chestAnimation.clip.wrapMode = WrapMode.PingPong;
            }
        }

        /// <summary>
        /// Returns null when the Resources path fails to load, so callers must skip it; renaming
        /// drops Unity's "(Clone)" suffix.
        /// </summary>
        private GameObject LoadReward(string prefabName)
        {
            var prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogErrorFormat("Can't load animation prefab {0}", prefabName);
                return null;
            }

            var reward = Instantiate(prefab);
            reward.transform.parent = this.transform;
            reward.name = prefab.name;

            return reward;
        }

        /// <summary>
        /// Signature of the per-item reward actions looked up in ApplyReward.
        /// </summary>
        delegate void RewardHandler(ItemReward r);

        /// <summary>
        /// Unsubscribes every chest first so only one pick is accepted. If a different chest holds
        /// the center scale, the two swap places so the picked chest ends up in the center before
        /// it opens; if the touched chest is already centered, it opens at once.
        /// </summary>
        void OnChestTouch(GameObject obj)
        {
            GameObject other = null;
            foreach (var chest in chests)
            {
                var handler = chest.GetComponent<TouchHandler>();
                if (handler != null)
                {
                    handler.onTouchDown -= OnChestTouch;
                }
                if (chest != obj && chest.transform.localScale == new Vector3(0.8f, 0.8f, 0.8f) * scaleFactor)
                {
                    other = chest;
                }
            }
            if (other != null)
            {
                MoveChest(other, obj.transform.position, obj.transform.localScale);
                MoveChest(obj, other.transform.position, other.transform.localScale);
                StartCoroutine(OnSwapChests(obj));
            }
            else
            {
                OnSelectChest(obj);
            }
        }

        /// <summary>
        /// Waits out the swap tween so the reward is positioned against the chest's final center
        /// position.
        /// </summary>
        IEnumerator OnSwapChests(GameObject obj)
        {
            yield return new WaitForSeconds(swapTime);
            OnSelectChest(obj);
        }

        /// <summary>
        /// The touched chest's list index selects its paired reward; the bounds check covers lists
        /// of unequal length when fewer rewards than chests existed.
        /// </summary>
        void OnSelectChest(GameObject obj)
        {
            var i = chests.IndexOf(obj);
            if (i >= 0 && i < drop.Count)
            {
                var r = drop[i];
                StartCoroutine(ShowReward(r.gameObject, obj));
                StartCoroutine(ApplyReward(r));
            }
            ShowChestAnimation(open, chests[i]);
        }

        /// <summary>
        /// After 0.7 seconds, shows the win text, and once the TimeBomb completes, scales the
        /// reward up and runs the handler whose key equals reward.Item. An unmatched Item runs no
        /// handler and leaves applyReward false, so only the five-second auto-close ends the
        /// window.
        /// </summary>
        IEnumerator ApplyReward(ItemReward reward)
        {
            yield return new WaitForSeconds(0.7f);
            var globals = GameGlobals.Instance;
            var handlers = new Dictionary<string, RewardHandler>()
            {
                {"extralife", r => {
                globals.LifeCount += 1;
                OnApplyLife(r); } },
                {"unlimlife", r => {
                // Adds Count hours of unlimited lives, from now when no period is running.
                globals.UndyendTime = (globals.UndyendTime > globals.GlobalIngameTime ? globals.UndyendTime : globals.GlobalIngameTime).AddHours(r.Count);
                OnApplyLife(r); }},
                {"MagicWand", r => {OnApplySkill(r);}},
                {"matchelement", r => { OnApplyElement(r); }}
            };
            Description.gameObject.SetActive(true);
            Description.text = Localization.GetLocalizedString("key_thimberlig_win");

            Zenrevik.TimeBomb.Create(null, 1f,"urprise_motherfucker").OnComplete += (a) =>
            {
                foreach (var kvp in handlers)
                {
                    if (reward.Item == kvp.Key)
                    {
                        var anim = reward.transform.DOScale(new Vector3(2f, 2f, 1f), 0.5f);
                        anim.SetEase(Ease.InBack);
                        // applyReward is set only when the enlarge tween finishes, so a click
                        // before then cannot close the window mid-animation.
                        anim.OnComplete(() =>
                        {
                            applyReward = true;
                            kvp.Value(reward);
                        });
                        anim.Play();
                        break;
                    }
                }
                
            };
            // The ray effect is created only when a light image is assigned, and is centered on
            // AnimationPlace at unit scale.
            if (lightImage != null)
            {
                lightImage.gameObject.SetActive(true);
                chistRay = Instantiate(Resources.Load<GameObject>("rewards/surpriseRay"));
                chistRay.transform.parent = AnimationPlace.transform;
                chistRay.transform.localScale = Vector3.one;
                chistRay.transform.localPosition = Vector3.zero;
                var splash = chistRay.transform.Find("splash");
                if (splash != null)
                {
                    splash.GetComponent<ParticleSystem>().Play();
                }
            }
            // Closes automatically after five seconds whether or not the player clicks.
            StartCoroutine(CloseWindow(5f));
        }

        /// <summary>
        /// Clicks reach here through the BoxCollider2D sized in Start.
        /// </summary>
        private void OnMouseDown()
        {
            if (applyReward)
            {
                StartCoroutine(CloseWindow(0));
            }
        }

        /// <summary>
        /// Hides the window first, then notifies the optional subscriber set through
        /// OnTakeVideoReward.
        /// </summary>
        private IEnumerator CloseWindow(float t)
        {
            yield return new WaitForSeconds(t);
            Manager.HideWindow(Me);
            if (onTakeVideoReward != null)
            {
                onTakeVideoReward();
            }
        }

        /// <summary>
        /// Shrinks the enlarged reward back to normal size and queues its element id in
        /// BonusMatchElements.
        /// </summary>
        private void OnApplyElement(ItemReward reward)
        {
            var globals = GameGlobals.Instance;
            var anim = reward.transform.DOScale(new Vector3(1, 1, 1), 0.5f);
            anim.SetEase(Ease.OutBack);
            anim.Play();
            globals.BonusMatchElements.Enqueue(reward.ElementID);
        }

        /// <summary>
        /// Jumps the reward to a point near the window's top-left corner; for a 768×1024 window the
        /// local target is (-240, 450), while it shrinks to 0.6.
        /// </summary>
        private void OnApplyLife(ItemReward reward)
        {
            var animJump = reward.transform.DOLocalJump(new Vector2(-winSize.x / 2 + 144, winSize.y / 2 - 62), 1, 1, 0.5f);
            animJump.SetEase(Ease.InOutCubic);
            animJump.Play();
            var animScale = reward.transform.DOScale(new Vector3(0.6f, 0.6f, 1), 0.5f);
            animScale.SetEase(Ease.InOutCubic);
            animScale.Play();

        }

        /// <summary>
        /// Picks a random unblocked fairy from the pool and clones it; if none is unblocked,
        /// nothing is granted or shown. The first skill whose Id contains reward.Item gains
        /// reward.Count.
        /// </summary>
        private void OnApplySkill(ItemReward reward)
        {
            var g = GameGlobals.Instance;
            var rnd = new System.Random();
            var unblockedFairies = g.Fairys.Pool.Where(o => !o.Blocked);
            var shuffledFairies = unblockedFairies.OrderBy(o => rnd.Next()).ToArray();

            if (shuffledFairies.Length > 0)
            {
                var fairyObject = Instantiate(shuffledFairies[0].gameObject);
                var fairy = fairyObject.GetComponent<Fairy>();
                var skills = fairy.Skills.Where(s => s.Id.Contains(reward.Item)).ToArray();
                fairy.GUIAnimation.gameObject.SetActive(true);
                fairy.GUIAnimation.startingAnimation = "happy";
                fairy.GUIAnimation.startingLoop = true;

                if (skills.Length > 0)
                {
                    g.Skills.IncreaceCount(skills[0].Id, reward.Count, true);
                }

                fairyObject.transform.SetParent(this.transform);
                fairyObject.transform.localScale = Vector3.one;
                // Starts the fairy 100 units left of the window's bottom-left edge, then slides it
                // 200 units right so it enters the screen.
                fairyObject.transform.localPosition = new Vector3(-winSize.x / 2 - 100, -winSize.y / 2 + 50, -200);
                // Toggling the object off and on makes Unity run its disable and enable callbacks
                // again after the animation settings above have been changed.
                fairyObject.SetActive(false);
                fairyObject.SetActive(true);
                var animMove = fairyObject.transform.DOLocalMoveX(fairyObject.transform.localPosition.x + 200, 0.5f);
                animMove.SetEase(Ease.OutBack);
                // After the fairy arrives, the reward jumps onto it; on landing, the fairy pulses
                // to 1.5× and back in 0.1 seconds each way, and the reward is hidden.
                animMove.OnComplete(() =>
                {
                    var jump = reward.transform.DOLocalJump(fairyObject.transform.localPosition, 1, 1, 0.5f);
                    jump.SetEase(Ease.InOutCubic);
                    jump.OnComplete(() =>
                    {
                        var scale = fairyObject.transform.localScale;
                        fairyObject.transform.DOScale(scale * 1.5f, 0.1f).Play().OnComplete(() =>
                        {
                            fairyObject.transform.DOScale(scale, 0.1f).Play();
                        });
                        reward.gameObject.SetActive(false);
                    });
                    jump.Play();

                    var animScale = reward.transform.DOScale(new Vector3(0.6f, 0.6f, 1), 0.5f);
                    animScale.SetEase(Ease.InOutCubic);
                    animScale.Play();
                });
                animMove.Play();
            }
        }
    }

    /// <summary>
    /// Re-raises Unity's collider mouse callbacks as events carrying this GameObject; each is
    /// raised only when it has subscribers, and it works only on objects that have a collider.
    /// </summary>
    class TouchHandler : MonoBehaviour
    {
        public delegate void Event(GameObject obj);
        public event Event onTouchDown;
        public event Event onTouchUp;
        public event Event onTouchMove;

        void OnMouseDrag()
        {
            if (this.onTouchMove != null)
            {
                this.onTouchMove(this.gameObject);
            }
        }

        void OnMouseUp()
        {
            if (this.onTouchUp != null)
            {
                this.onTouchUp(this.gameObject);
            }
        }

        void OnMouseDown()
        {
            if (this.onTouchDown != null)
            {
                this.onTouchDown(this.gameObject);
            }
        }
    }

}
