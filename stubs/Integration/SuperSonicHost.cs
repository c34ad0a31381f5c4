// Stand-in for the ad service's host (Supersonic) behind ADS.SuperSonicHost, written for this
// project; it is not the ad SDK. It registers, but never has an ad to show.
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

        public bool Registered { get; private set; }

        public void Register()
        {
            Registered = true;
            Debug.Log("SuperSonicHost registered: no ads available");
        }

        /// <summary>
        /// Shows a rewarded video and calls onWatched once it has been watched; false when there is
        /// no video to show, which here is always.
        /// </summary>
        public bool ShowRewardedVideo(Action onWatched)
        {
            return false;
        }
    }
}
