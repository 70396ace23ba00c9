/*
 * A Unity component that owns a set of persistent timers keyed by id. It ticks each timer every
 * frame and forwards each timer's trigger through TimerTriggered. CreateAllTimers must run before
 * the other methods, because they look timers up in the dictionary it fills. When the app regains
 * focus, every timer is reloaded from its saved completion moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameFramework.Timers
{
    public class PersistantTimerList : MonoBehaviour
    {
        public event Action<string> TimerTriggered = delegate { };
    
        private readonly Dictionary<string, PersistantTimer> _allTimers = new Dictionary<string, PersistantTimer>();

        public void CreateAllTimers(string[] timerIds)
        {
            // Calling this again replaces the whole set; a duplicate id in timerIds makes Add
            // throw.
            _allTimers.Clear();
            foreach (var timerId in timerIds)
            {
                var timer = new PersistantTimer(timerId);
                timer.Triggered += OnTimerTriggered;
                _allTimers.Add(timerId, timer);
            }
        }
    
        public void LoadAllTimers()
        {
            foreach (var timer in _allTimers.Values)
            {
                timer.LoadTimer();
            }
        }

        
        public PersistantTimer Get(string timerId)
        {
            // An id not passed to CreateAllTimers throws KeyNotFoundException; StartTimer and
            // CancelTimer share this behaviour.
            return _allTimers[timerId];
        }

        public void StartTimer(string timerId, int time)
        {
            var timer = _allTimers[timerId];
            timer.Reset(time);
        }

        public void CancelTimer(string timerId)
        {
            var timer = Get(timerId);
            timer.Cancel();
        }
    
        private void Update()
        {
            foreach (var timer in _allTimers.Values)
            {
                timer.Update(Time.deltaTime);
            }
        }

        private void OnTimerTriggered(string timerId)
        {
            TimerTriggered.Invoke(timerId);
        }
        
        private void OnApplicationFocus(bool hasFocus)
        {
            // Only gaining focus matters; reloading recomputes remaining time from the clock,
            // which covers time when Update did not run.
            if (!hasFocus)
            {
                return;
            }

            foreach (var timer in _allTimers.Values)
            {
                timer.LoadTimer();
            }
        }
    }
}
