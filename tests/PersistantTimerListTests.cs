/*
 * Unit tests drive PersistantTimerList from both sides: Create follows the game's setup order,
 * while Frame and Send stand in for engine frames and for private messages reached through
 * reflection. PlayerPrefs is a static store shared by every test, so Create first deletes each
 * id's key. Passing keep as true skips that deletion, so a second list reads what an earlier list
 * saved, as a restart would.
 */
using System.Collections.Generic;
using System.Reflection;
using GameFramework.Timers;
using UnityEngine;
using Xunit;

public class PersistantTimerListTests
{
    /// <summary>
    /// Builds the PlayerPrefs key a timer with this id uses, so tests can plant or inspect saved
    /// state directly.
    /// </summary>
    private static string Key(string id) => PersistantTimer.TimerKey + id;

    // The game's part: create, listen, load; each id starts from a deleted key unless kept.
    private static PersistantTimerList Create(List<string> triggered, bool keep, params string[] ids)
    {
        foreach (var id in ids)
        {
            if (!keep)
            {
                PlayerPrefs.DeleteKey(Key(id));
            }
        }
        var list = new PersistantTimerList();
        list.CreateAllTimers(ids);
        list.TimerTriggered += triggered.Add;
        list.LoadAllTimers();
        return list;
    }

    // The engine's part: private messages called by name.
    private static void Send(PersistantTimerList list, string message, params object[] args) =>
        typeof(PersistantTimerList).GetMethod(message, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, args);

    private static void Frame(PersistantTimerList list, float deltaTime)
    {
        // Time.deltaTime is a static field, so it is set before each Update.
        Time.deltaTime = deltaTime;
        Send(list, "Update");
    }

    [Fact]
    public void StartedTimerCountsDownAndTriggersOnce()
    {
        var triggered = new List<string>();
        var list = Create(triggered, false, "a");
        var reported = new List<float>();
        list.Get("a").RemainingTimeUpdated += reported.Add;
        list.StartTimer("a", 5);
        Frame(list, 2);
        Frame(list, 3);
        Frame(list, 1);
        // Starting at 5 reports 5; a frame of 2 leaves 3; a frame of 3 reaches 0 and triggers; the
        // extra frame of 1 adds neither a report nor a second trigger, and the saved key is gone
        // afterwards.
        Assert.Equal(new[] { 5f, 3f, 0f }, reported);
        Assert.Equal(new[] { "a" }, triggered);
        Assert.False(PlayerPrefs.HasKey(Key("a")));
    }

    [Fact]
    public void LoadingAgainStillTriggersOnce()
    {
        var triggered = new List<string>();
        var list = Create(triggered, false, "a");
        // Loading a second time must still give just one trigger when the timer expires.
        list.LoadAllTimers();
        list.StartTimer("a", 1);
        Frame(list, 1);
        Assert.Equal(new[] { "a" }, triggered);
    }

    [Fact]
    public void TimerThatNeverRanSavesNothing()
    {
        PlayerPrefs.DeleteKey(Key("a"));
        // A timer built outside any list with no saved key must write nothing on save and raise
        // nothing on load.
        var timer = new PersistantTimer("a");
        var triggered = new List<string>();
        timer.Triggered += triggered.Add;
        timer.SaveTimer();
        Assert.False(PlayerPrefs.HasKey(Key("a")));
        timer.LoadTimer();
        Assert.Empty(triggered);
    }

    [Fact]
    public void RestartRestoresSavedTimers()
    {
        var first = Create(new List<string>(), false, "a", "b", "c");
        first.StartTimer("a", 100);
        // b's planted value makes it trigger while the second list loads, while c has no key and
        // reads back as -1.
        PlayerPrefs.SetString(Key("b"), "1");
        var triggered = new List<string>();
        var second = Create(triggered, true, "a", "b", "c");
        // A little real time passes between saving and reloading, hence the range rather than
        // exactly 100.
        Assert.InRange(second.Get("a").RemainingTime, 99, 100);
        Assert.Equal(new[] { "b" }, triggered);
        Assert.Equal(-1, second.Get("c").RemainingTime);
    }

    [Fact]
    public void CancelledTimerStaysSilent()
    {
        var triggered = new List<string>();
        var list = Create(triggered, false, "a");
        list.StartTimer("a", 5);
        list.CancelTimer("a");
        Frame(list, 10);
        Assert.Empty(triggered);
        Assert.False(PlayerPrefs.HasKey(Key("a")));
    }

    [Fact]
    public void RegainedFocusRecomputesFromSavedEndTime()
    {
        var list = Create(new List<string>(), false, "a");
        list.StartTimer("a", 100);
        // Moves a's saved value 50 lower; remaining time stays 100 when focus is lost and drops to
        // about 50 only once focus returns.
        PlayerPrefs.SetString(Key("a"), "" + (long.Parse(PlayerPrefs.GetString(Key("a"), "0")) - 50));
        Send(list, "OnApplicationFocus", false);
        Assert.Equal(100, list.Get("a").RemainingTime);
        Send(list, "OnApplicationFocus", true);
        Assert.InRange(list.Get("a").RemainingTime, 49, 50);
    }

    [Fact]
    public void UnknownIdThrows()
    {
        var list = Create(new List<string>(), false, "a");
        // An id never passed to CreateAllTimers throws KeyNotFoundException from Get, StartTimer
        // and CancelTimer alike.
        Assert.Throws<KeyNotFoundException>(() => list.Get("x"));
        Assert.Throws<KeyNotFoundException>(() => list.StartTimer("x", 1));
        Assert.Throws<KeyNotFoundException>(() => list.CancelTimer("x"));
    }
}
