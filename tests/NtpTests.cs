/*
 * Tests the NTP component against a local server: each test adds the component, runs frames until
 * its sync coroutine ends, and checks NTP's static times and the NTP_UTC and NTP_Delta prefs.
 * PlayerPrefs, NTP's statics and the server process are shared, so the assembly attribute turns
 * off parallel tests. SIGSTOP on the server exposes what holds before any reply, and rewriting a
 * hosts file sends pool.ntp.org to addresses that fail.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Needs the NTP server that stubs/ntp/run.sh starts, 5 s ahead of this machine's clock.
public class NtpTests
{
    // Frames of 10 ms until no coroutine runs; fails past 500.
    private static void RunFramesUntilSyncEnds()
    {
        for (int frame = 0; MonoBehaviour.RunFrame() > 0; frame++)
        {
            Assert.True(frame < 500, "the sync did not end");
            Thread.Sleep(10);
        }
    }

    private static double SecondsAhead(DateTime time)
    {
        return (time - DateTime.UtcNow).TotalSeconds;
    }

    [Fact]
    public void SyncAtStartTakesTheServersTimeAndStoresIt()
    {
        PlayerPrefs.DeleteAll();
        new GameObject().AddComponent<NTP>();
        RunFramesUntilSyncEnds();

        // UTCLastSync is a fixed instant, so its lead over the device clock shrinks as frames pass
        // after the sync; hence its lower bound of 4.0 rather than 4.9.
        Assert.InRange(SecondsAhead(NTP.UTCNow), 4.9, 5.1);
        Assert.InRange(SecondsAhead(NTP.UTCLastSync), 4.0, 5.1);
        // NTP_UTC holds DateTime.ToBinary as decimal text and NTP_Delta the server's lead in
        // ticks, here about 5 s, or 50,000,000 ticks.
        Assert.Equal(NTP.UTCLastSync.ToBinary().ToString(), PlayerPrefs.GetString("NTP_UTC"));
        Assert.InRange(TimeSpan.FromTicks(long.Parse(PlayerPrefs.GetString("NTP_Delta"))).TotalSeconds, 4.9, 5.1);
    }

    // Stops or continues the NTP server, so that a test can read what holds before any reply.
    private static void SignalServer(string signal)
    {
        Process.Start("kill", signal + " " + Environment.GetEnvironmentVariable("NTP_SERVER_PID")).WaitForExit();
    }

    private static void AddNtpBeforeAnyReply(Action check)
    {
        SignalServer("-STOP");
        try
        {
            new GameObject().AddComponent<NTP>();
            check();
        }
        finally
        {
            // Resumes the server even when check throws, so later tests still get replies.
            SignalServer("-CONT");
        }
        RunFramesUntilSyncEnds();
    }

    [Fact]
    public void StoredValuesServeBeforeAnyReplyAndAnUnparsableTimeIsIgnored()
    {
        DateTime stored = new DateTime(2020, 1, 1);
        PlayerPrefs.SetString("NTP_UTC", stored.ToBinary().ToString());
        PlayerPrefs.SetString("NTP_Delta", TimeSpan.FromHours(1).Ticks.ToString());
        AddNtpBeforeAnyReply(() =>
        {
            Assert.Equal(stored, NTP.UTCLastSync);
            // With a stored lead of one hour, UTCNow before any reply is device time plus about
            // 3600 s.
            Assert.InRange(SecondsAhead(NTP.UTCNow), 3599, 3601);
        });

        DateTime synced = NTP.UTCLastSync;
        PlayerPrefs.SetString("NTP_UTC", "not a time");
        // synced is the time the previous sync set; an unparsable NTP_UTC must leave it in place
        // rather than replace it.
        AddNtpBeforeAnyReply(() => Assert.Equal(synced, NTP.UTCLastSync));
    }

    [Fact]
    public void ResumeStartsAnotherSyncAndPauseNone()
    {
        GameObject gameObject = new GameObject();
        gameObject.AddComponent<NTP>();
        RunFramesUntilSyncEnds();
        DateTime first = NTP.UTCLastSync;

        // Keeps the next sync's time strictly later than first.
        Thread.Sleep(50);
        gameObject.SendMessage("OnApplicationPause", true);
        RunFramesUntilSyncEnds();
        // A pause with true starts no sync, so the last sync time stays as it was.
        Assert.Equal(first, NTP.UTCLastSync);

        gameObject.SendMessage("OnApplicationPause", false);
        RunFramesUntilSyncEnds();
        Assert.True(NTP.UTCLastSync > first);

        // An attempt whose receive fails (nothing listens on 127.0.0.2), whose connect is refused
        // (the broadcast address) or that gets no reply ends, and the next resume syncs.
        DateTime synced = NTP.UTCLastSync;
        foreach (string address in new[] { "127.0.0.2", "255.255.255.255" })
        {
            PointPoolAt(address);
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                gameObject.SendMessage("OnApplicationPause", false);
                RunFramesUntilSyncEnds();
                Assert.True(watch.Elapsed.TotalSeconds < 1, "the failed attempt waited for a reply");
            }
            finally
            {
                // Restores loopback even if the assertion fails, so the remaining steps and tests
                // reach the server.
                PointPoolAt("127.0.0.1");
            }
        }
        SignalServer("-STOP");
        try
        {
            gameObject.SendMessage("OnApplicationPause", false);
            RunFramesUntilSyncEnds();
        }
        finally
        {
            SignalServer("-CONT");
        }
        // A stopped server gives no reply; that attempt ends without touching UTCLastSync, and the
        // next resume, with the server back, syncs again.
        Assert.Equal(synced, NTP.UTCLastSync);
        gameObject.SendMessage("OnApplicationPause", false);
        RunFramesUntilSyncEnds();
        Assert.True(NTP.UTCLastSync > synced);
    }

    // Points pool.ntp.org at the address in the hosts file that stubs/ntp/run.sh made.
    private static void PointPoolAt(string address)
    {
        File.WriteAllText(Environment.GetEnvironmentVariable("NTP_HOSTS"), "127.0.0.1 localhost\n" + address + " pool.ntp.org\n");
    }
}

public class LeaderboardTests
{
    [Fact]
    public void HigherScoresFirstThenReverseNameOrder()
    {
        var scores = new System.Collections.Generic.List<LeaderboardScore>
        {
            new LeaderboardScore { name = "ann", score = 10 },
            new LeaderboardScore { name = "bob", score = 30 },
            new LeaderboardScore { name = "cat", score = 10 },
        };
        scores.Sort();
        Assert.Equal(new[] { "bob", "cat", "ann" }, scores.ConvertAll(s => s.name));
        // CompareTo gives 1 both for null and for an object that is not a LeaderboardScore, here a
        // string.
        Assert.Equal(1, scores[0].CompareTo(null));
        Assert.Equal(1, scores[0].CompareTo("bob"));
    }
}
