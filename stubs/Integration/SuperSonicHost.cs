// Stand-in for the ad service's host (Supersonic) behind ADS.SuperSonicHost, written for this
// project; it is not the ad SDK. It registers, and a rewarded video is always there: a blank one
// (the RewardedVideo object) plays for three seconds of frames and is then reported watched.
using System;
using UnityEngine;

namespace ADS
{
    public class SuperSonicHost
    {
        private static SuperSonicHost _instance;

        public static SuperSonicHost Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SuperSonicHost();
                return _instance;
            }
        }

        public void Register()
        {
            Debug.Log("SuperSonicHost registered");
        }

        /// <summary>
        /// Shows a rewarded video and calls onWatched once it has been watched; false when there is
        /// no video to show, which here never happens.
        /// </summary>
        public bool ShowRewardedVideo(Action onWatched)
        {
            Debug.Log("SuperSonicHost: rewarded video playing");
            new GameObject("RewardedVideo").AddComponent<RewardedVideo>().OnWatched = onWatched;
            return true;
        }

        /// <summary>
        /// The blank video: it plays for Length seconds, then goes and reports it watched.
        /// </summary>
        private class RewardedVideo : MonoBehaviour
        {
            private const float Length = 3f;

            public Action OnWatched;

            private float played;

            private void Update()
            {
                played += Time.unscaledDeltaTime;
                if (played < Length)
                    return;
                Destroy(gameObject);
                Debug.Log("SuperSonicHost: rewarded video watched");
                OnWatched();
            }
        }
    }
}
