using System;
using UnityEngine;

namespace Zenrevik
{
    /// <summary>
    /// A one-shot timer: OnComplete receives the owner once the seconds have passed in game time
    /// (Time.deltaTime, so a zero timeScale holds it). The bomb lives on its own object, so it still
    /// goes off when the owner is destroyed meanwhile; the owner then reads as null. A scene load
    /// removes a bomb that has not gone off yet.
    /// </summary>
    public class TimeBomb : MonoBehaviour
    {
        public event Action<GameObject> OnComplete;

        private GameObject _owner;
        private float _timeLeft;

        /// <summary>
        /// The tag only names the bomb's object.
        /// </summary>
        public static TimeBomb Create(GameObject owner, float seconds, string tag)
        {
            var bomb = new GameObject("TimeBomb " + tag).AddComponent<TimeBomb>();
            bomb._owner = owner;
            bomb._timeLeft = seconds;
            return bomb;
        }

        private void Update()
        {
            _timeLeft -= Time.deltaTime;
            if (_timeLeft > 0f) return;

            // Disabled and destroyed first, so a handler that throws cannot make it go off again.
            enabled = false;
            Destroy(gameObject);
            if (OnComplete != null)
                OnComplete(_owner);
        }
    }
}
