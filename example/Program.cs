// Plays the engine's part (frames, focus, PlayerPrefs across runs) and the game's around PersistantTimerList.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using GameFramework.Timers;
using UnityEngine;

var timers = new PersistantTimerList();
// Invokes a non-public instance method by name, the way the engine delivers messages such as
// Update; reflection wraps any exception the method throws, which is why the catch below prints
// InnerException when there is one.
void Send(string message, params object[] args) =>
    typeof(PersistantTimerList).GetMethod(message, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timers, args);

// Timers are created and their handlers attached before LoadAllTimers, so triggers and time
// reports raised while loading saved state are printed too.
timers.CreateAllTimers(args);
timers.TimerTriggered += id => Console.WriteLine(id + " triggered");
foreach (var id in args)
{
    timers.Get(id).RemainingTimeUpdated += time => Console.WriteLine(id + " " + time.ToString("0.0"));
}
timers.LoadAllTimers();

string line;
while ((line = Console.ReadLine()) != null)
{
    // A blank line leaves words empty, so words[0] throws and the catch prints it; bad numbers and
    // unknown ids end there too.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words[0])
        {
            case "start": timers.StartTimer(words[1], int.Parse(words[2])); break;
            case "cancel": timers.CancelTimer(words[1]); break;
            case "wait":
                var seconds = float.Parse(words[1]);
                var clock = Stopwatch.StartNew();
                var last = TimeSpan.Zero;
                // Each pass sleeps about 500 ms, measures real elapsed time since the previous
                // frame and sends one Update with it, so "wait 2" gives roughly four frames of
                // about 0.5 s each.
                while (clock.Elapsed.TotalSeconds < seconds)
                {
                    Thread.Sleep(500);
                    var now = clock.Elapsed;
                    Time.deltaTime = (float) (now - last).TotalSeconds;
                    last = now;
                    Send("Update");
                }
                break;
            case "away":
                Send("OnApplicationFocus", false);
                // No Update is sent while away, so time spent here reaches the timers only through
                // the two focus messages.
                Thread.Sleep(TimeSpan.FromSeconds(float.Parse(words[1])));
                Send("OnApplicationFocus", true);
                break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine(e.InnerException ?? e);
    }
}
