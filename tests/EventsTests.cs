/*
 * These tests check registration, the session events and how queued events move through the
 * on-disk Cache folder to the server. The server writes each received batch as a file in the data
 * folder's events directory. A test waits for registration by stepping until a SessionStart event
 * is queued. The send timing is tuned through MaxEventBatchSize, EventBatchSendRate,
 * LockSendEvents and internet reachability.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Assets.SyranexAPI.Scripts;
using UnityEngine;
using Xunit;

using EventType = Assets.SyranexAPI.Scripts.SyranexAPIEvents.EventType;

public class EventsTests : SceneTest
{
    private static SyranexAPIEvents Events
    {
        get { return SyranexAPIEvents.Instance; }
    }

    private void StepUntilRegistered()
    {
        StepUntil(() => Events.EventBatchList.Any(e => e.eventType == (int)EventType.SessionStart));
    }

    [Fact]
    public void RegistrationRaisesInitializedWithTheAppSetupThenStartsTheSession()
    {
        WriteApp("CustomInApps", "", "coins_100", "no_ads");
        int raised = 0;
        SyranexAPI.InitializedEvent += (sender, e) => raised++;
        StepUntilRegistered();

        Assert.Equal(1, raised);
        Assert.Equal(SyranexAPI.FreemiumType.CustomInApps, SyranexAPI.Instance.AppFreemiumType);
        Assert.Equal(new[] { "coins_100", "no_ads" }, SyranexAPI.Instance.InAppProductIDs);
        // After registration only the session-start event is queued.
        SyranexAPIEvents.AppCustomEvent start = Events.EventBatchList.Single();
        Assert.True(Guid.TryParse(start.deviceToken, out _));
        Assert.Equal(SyranexAPI.DeviceToken, start.deviceToken);
        Assert.Equal(SyranexAPIEvents.sessionUID.ToString(), start.sessionGuid);
        // "FirstSession" is expected because each test starts in a fresh data folder.
        Assert.Equal("FirstSession", start.param1);
    }

    [Fact]
    public void FailedRegistrationRaisesNothing()
    {
        // The server is disposed before any frame runs, so registration cannot reach it.
        Server.Dispose();
        bool raised = false;
        SyranexAPI.InitializedEvent += (sender, e) => raised = true;
        StepUntil(() => Log.Contains("Registration failed"));
        Assert.False(raised);
        Assert.Empty(Events.EventBatchList);
    }

    [Fact]
    public void EventsReachTheServerThroughTheCacheAndAFileGoesOnlyOnSuccess()
    {
        string refused = Path.Combine(CachePath, "ebatchrefused.txt");
        // This cache file holds "{}", and the server answers it with 400, so the file is expected
        // to stay in the cache.
        File.WriteAllText(refused, "{}");
        // A batch size of 2 lets session start plus level start fill one batch; with the 1 s send
        // rate, a send round comes every 50 frames of 0.02 s.
        Events.MaxEventBatchSize = 2;
        Events.EventBatchSendRate = 1f;
        StepUntilRegistered();
        Events.SendCustomEvent(EventType.LevelStart, new[] { "level 1" }, string.Empty);

        string received = Path.Combine(Folder, "events");
        // The test waits for one received batch, for only the refused file left in the cache, and
        // for its 400 answer.
        StepUntil(() => Directory.GetFiles(received).Length == 1 && Directory.GetFiles(CachePath).Length == 1
            && Log.Contains("events:Status Code:400"));
        Assert.True(File.Exists(refused));
        JsonArray batch = JsonNode.Parse(File.ReadAllText(Directory.GetFiles(received)[0])).AsArray();
        Assert.Equal(new[] { (int)EventType.SessionStart, (int)EventType.LevelStart }, batch.Select(e => (int)e["eventType"]));
        Assert.Equal("level 1", (string)batch[1]["param1"]);
    }

    [Fact]
    public void ASendRoundLongerThanTheSendRateSendsEachFileOnce()
    {
        File.WriteAllText(Path.Combine(CachePath, "ebatchold.txt"), "[{\"eventType\":10}]");
        // A rate of 0 lets a new round become due on every frame, even while an earlier round is
        // still waiting for the server; the old file must still arrive and be logged just once.
        Events.EventBatchSendRate = 0f;
        StepUntil(() => Directory.GetFiles(CachePath).Length == 0);
        Assert.Single(Directory.GetFiles(Path.Combine(Folder, "events")));
        Assert.Single(Log.Split('\n'), line => line.Contains("Custom event cache found"));
    }

    [Fact]
    public void ShortParamsArePaddedToTen()
    {
        // No frame is stepped, yet the event is queued at once.
        Events.SendCustomEvent(EventType.Info, new[] { "a", "b" }, "adv");
        SyranexAPIEvents.AppCustomEvent info = Events.EventBatchList.Single();
        Assert.Equal((int)EventType.Info, info.eventType);
        // Parameters that are not given stay null in the queued event.
        Assert.Equal(new[] { "a", "b", null }, new[] { info.param1, info.param2, info.param10 });
        Assert.Equal("adv", info.advGuid);
    }

    [Fact]
    public void LockedOrOfflineEventsSendNothing()
    {
        File.WriteAllText(Path.Combine(CachePath, "ebatchold.txt"), "[]");
        Events.EventBatchSendRate = 0.1f;
        Events.LockSendEvents = true;
        // There are 20 frames of 0.02 s, which is 0.4 s or four send periods of 0.1 s, with
        // sending locked.
        for (int i = 0; i < 20; i++)
            Engine.Step(0.02f);
        Events.LockSendEvents = false;
        Application.internetReachability = NetworkReachability.NotReachable;
        // Another 0.4 s passes while offline; in neither phase may the cache be read.
        for (int i = 0; i < 20; i++)
            Engine.Step(0.02f);
        Assert.DoesNotContain("Custom event cache found", Log);

        // Carrier data counts as reachable, so the cache file is then sent and removed.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        StepUntil(() => Directory.GetFiles(CachePath).Length == 0);
    }

    [Fact]
    public void SessionEndIsCachedOnQuitAndTheNextRunIsTheNextSession()
    {
        StepUntilRegistered();
        // There are 60 frames of 0.02 s, or 1.2 s of session time, before quitting.
        for (int i = 0; i < 60; i++)
            Engine.Step(0.02f);
        Engine.Quit();

        string[] cached = Directory.GetFiles(CachePath);
        JsonArray batch = JsonNode.Parse(File.ReadAllText(cached.Single())).AsArray();
        Assert.Equal("FirstSession", (string)batch[1]["param1"]);
        Assert.Equal((int)EventType.SessionEnd, (int)batch[1]["eventType"]);
        // param3 holds Time.time cut to whole seconds by the int cast.
        Assert.Equal(((int)Time.time).ToString(), (string)batch[1]["param3"]);

        // Reloading with the same data folder acts as the next run, so the session is
        // "NextSession" and the batch cached on quit is later sent and deleted.
        Load();
        StepUntilRegistered();
        Assert.Equal("NextSession", Events.EventBatchList.Single().param1);
        StepUntil(() => !File.Exists(cached[0]));
    }
}
