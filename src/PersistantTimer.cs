/*
 * A countdown timer that survives app restarts by saving its completion moment, in whole seconds
 * since DateTime's zero tick, to PlayerPrefs under "Timer" plus its id. Reset sets and saves a new
 * completion moment. Update counts down by frame time, and LoadTimer recomputes the remaining time
 * from the saved moment, so time passed while closed is counted. Each change goes through Notify,
 * which reports the remaining time or, at zero or below, runs Trigger. Trigger cancels the timer,
 * deleting its key, and then raises both events.
 */
using System;
using UnityEngine;

namespace GameFramework.Timers
{
    public class PersistantTimer
    {
        public const string TimerKey = "Timer";
    
        public event Action<float> RemainingTimeUpdated = delegate { };
        public event Action<string> Triggered = delegate { };
        public float RemainingTime { get; private set; }

        private long _completionTimestamp;
        private readonly string _timerId;
        private readonly string _timerIdKey;
        /// <summary>
        /// RemainingTime of -1 marks an idle timer; Cancel and a missing saved key both set it.
        /// </summary>
        private bool Running => RemainingTime > 0;
    
        public PersistantTimer(string timerId)
        {
            _timerId = timerId;
            _timerIdKey = TimerKey + timerId;
        }

        public void LoadTimer()
        {
            if (!PlayerPrefs.HasKey(_timerIdKey))
            {
                RemainingTime = -1;
                return;
            }

            var timestampString = PlayerPrefs.GetString(_timerIdKey, "0");
            _completionTimestamp = long.Parse(timestampString);

            // With a saved value of 1000 and a current timestamp of 940, 60 seconds remain; at
            // 1010 it is -10, so Notify triggers at once.
            RemainingTime = _completionTimestamp - Timestamp();
            Notify();
        }
    
        public void Reset(int timeNeeded)
        {
            // Timestamps are truncated to whole seconds, so Reset(30) at 940.7 seconds gives a
            // completion of 970.
            _completionTimestamp = Timestamp() + timeNeeded;
            RemainingTime = timeNeeded;
            Notify();
            SaveTimer();
        }

        public void Update(float deltaTime)
        {
            if (!Running)
            {
                return;
            }
        
            RemainingTime -= deltaTime;
            Notify();
        }

        private void Notify()
        {
            if (RemainingTime <= 0)
            {
                Trigger();
            }
            else
            {
                RemainingTimeUpdated.Invoke(RemainingTime);
            }
        }

        private long Timestamp()
        {
            return (long) new TimeSpan(DateTime.UtcNow.Ticks).TotalSeconds;
        }

        private void Trigger()
        {
            // Cancel runs before the events, so handlers see an idle timer with its key already
            // deleted, and a Reset made inside a handler is kept.
            Cancel();
            RemainingTimeUpdated.Invoke(0);
            Triggered.Invoke(_timerId);
        }

        public void Cancel()
        {
            RemainingTime = -1;
            PlayerPrefs.DeleteKey(_timerIdKey);
            PlayerPrefs.Save();
        }

        public void SaveTimer()
        {
            // Idle or finished timers are never saved, so only a pending completion moment stays
            // in PlayerPrefs.
            if (RemainingTime <= 0)
            {
                return;
            }
            PlayerPrefs.SetString(_timerIdKey, "" + _completionTimestamp);
            PlayerPrefs.Save();
        }
    }
}
