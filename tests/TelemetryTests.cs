/*
 * Tests drive developer telemetry two ways: through a Session that types settings-window commands
 * and game events, and directly on a DevTelemetry built from delegates for the on switch, the URL
 * and an error sink. FreePort supplies a loopback port. The first test binds an HttpListener to it
 * to read the posted bodies, while the others leave it unbound so that every post is refused and
 * shows up as an error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BelnoNex;
using Xunit;

namespace FeteTimer.Tests;

/// <summary>Developer telemetry: through the settings window to a log server, then its sending rules.</summary>
public class TelemetryTests
{
    [Fact]
    public async Task EnabledTelemetryPostsActivityInOrder()
    {
        var url = $"http://127.0.0.1:{FreePort()}/log/";
        using var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        using var s = new Session();
        s.Run(
            "ui config", "click Developer", "click Enable dev telemetry", $"set Log server URL {url}", "draw",
            "login 73 Adamantoise", "addon _ToDoList Firmament|0h 1m 10s", "zone 886");

        var bodies = new List<string>();
        // Bodies are read until one mentions the alert, and each wait is capped at five seconds so
        // a missing post fails the test instead of hanging it.
        while (!bodies.Any(b => b.Contains("alert fired")))
        {
            var request = await server.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(5));
            bodies.Add(new StreamReader(request.Request.InputStream).ReadToEnd());
            request.Response.Close();
        }

        Assert.StartsWith("[FeteTimer] phase=Uncalibrated world=Adamantoise", bodies[0]);
        // Periodic phase snapshots can arrive between activity lines, so they are filtered out
        // before checking that calibration comes before the alert.
        var activity = bodies.Where(b => !b.StartsWith("[FeteTimer] phase=")).ToList();
        Assert.StartsWith("[FeteTimer] calibrated Adamantoise: ", activity[0]);
        Assert.StartsWith("[FeteTimer] alert fired world=73 lead=300s", activity[1]);
    }

    [Fact]
    public void RefusedPostGoesToTheDebugLogAndThePluginKeepsRunning()
    {
        using var s = new Session();
        s.Run(
            "ui config", "click Developer", "click Enable dev telemetry", $"set Log server URL http://127.0.0.1:{FreePort()}/log", "draw",
            "login 73 Adamantoise");
        // The refused post fails on another thread, so the test polls the output instead of
        // reading it right after Run.
        Assert.True(s.WaitFor("[log debug] DevLog post failed: "));
        Assert.Contains("== FeteTimer Settings ==", s.Run("draw"));
    }

    [Fact]
    public void SnapshotIsBuiltOncePerIntervalAndNothingIsSentWhenOffWithoutUrlOrDisposed()
    {
        var errors = new ConcurrentQueue<string>();
        var (on, url, built) = (true, $"http://127.0.0.1:{FreePort()}/log", 0);
        var telemetry = new DevTelemetry("Test", () => on, () => url, errors.Enqueue);
        // Three calls inside one 60-second interval should invoke the text factory once, so built
        // stays 1 and the single refused post gives exactly one error.
        for (var i = 0; i < 3; i++) telemetry.Snapshot(() => $"snapshot {++built}", 60_000);
        for (var i = 0; i < 50 && errors.IsEmpty; i++) Thread.Sleep(100);
        Assert.Equal(1, built);
        Assert.Single(errors);

        errors.Clear();
        on = false;
        telemetry.Log("off");
        (on, url) = (true, string.Empty);
        telemetry.Log("no url");
        // The URL is valid again, so the disposed case is not also a missing-URL case.
        url = $"http://127.0.0.1:{FreePort()}/log";
        telemetry.Dispose();
        telemetry.Log("disposed");
        // The sleep gives any background post time to fail and report an error before the queue is
        // checked.
        Thread.Sleep(500);
        Assert.Empty(errors);
    }

    /// <summary>A loopback port that nothing listens on.</summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
