using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace FeteTimer.Tests;

/// <summary>One test a job, each driving the plugin through the stand-in host with typed lines.</summary>
public class JobTests
{
    [Fact]
    public void LoadReadsSavedSettingsAndQuitUnloadsCleanly()
    {
        using var s = new Session();
        // Chat messages starts ticked, so this click turns it off, and the restart must bring back
        // that unticked box from the saved file.
        s.Run("ui config", "click Chat messages", "draw");
        Assert.Contains("[host] unloaded cleanly", s.Restart());
        Assert.Contains("[ ] Chat messages", s.Run("ui config", "draw"));
    }

    [Fact]
    public void CommandOpensMainWindowAndInstallerButtonToggles()
    {
        using var s = new Session();
        Assert.DoesNotContain("== FeteTimer ==", s.Run("draw"));
        Assert.Contains("== FeteTimer ==", s.Run("/fetetimer", "draw"));
        // A command with an argument must leave the window open rather than toggle it shut; only
        // the installer's main-ui button below toggles it.
        Assert.Contains("== FeteTimer ==", s.Run("/fetetimer again", "draw"));
        Assert.DoesNotContain("== FeteTimer ==", s.Run("ui main", "draw"));
    }

    [Fact]
    public void DumpLogsNestedTextNodesInWalkOrder()
    {
        using var s = new Session();
        // Node ids follow the host's layout order: root 1, "Firmament" 2, the child res node 3,
        // then " " 4, "Fête" 5 and "0h 4m 30s" 6. The blank text is expected to be left out and
        // the child's texts indented one level.
        var dump = s.Run("addon _ToDoList Firmament| |Fête|0h 4m 30s", "/fetetimer dump");
        Assert.Contains("node 2: \"Firmament\"\n  node 5: \"Fête\"\n  node 6: \"0h 4m 30s\"   <== parses as countdown (00:04:30)\n", dump);
        Assert.Contains("[log info] [FeteTimer] dump: addon 'Nothing' not found / not loaded.", s.Run("/fetetimer dump Nothing"));
    }

    [Fact]
    public void MainWindowShowsExpiredHintAndCalibratedWorlds()
    {
        var folder = Directory.CreateTempSubdirectory("fetetimer").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "pluginConfigs"));
        // The saved type name lets the host deserialize into the plugin's own Configuration. World
        // 73's fête was five minutes ago, well past the 90-second grace, so the window must show
        // the re-confirm hint instead of a countdown.
        File.WriteAllText(
            Path.Combine(folder, "pluginConfigs", "FeteTimer.json"),
            $$"""{"$type": "FeteTimer.Configuration, FeteTimer", "Calibrations": {"73": {"WorldName": "Adamantoise", "NextFeteUtc": "{{DateTime.UtcNow.AddMinutes(-5):o}}", "Confidence": "AddonText"} } }""");
        using var s = new Session(folder);
        var frame = s.Run("login 73 Adamantoise", "/fetetimer", "draw");
        Assert.Contains("World: Adamantoise  | Next fête: Visit the Firmament to re-confirm the next fête.", frame);
        Assert.Contains("Fêtes run every ~2h", frame);
        Assert.Contains("  Adamantoise | ", frame);
        // No `plugin` line has added a call gate, so teleport stays disabled.
        Assert.Contains("[Teleport to Firmament] (disabled)", frame);
        Assert.DoesNotContain("[dtr]", frame);
    }

    [Fact]
    public void CountdownInTheFirmamentCalibratesAndSaves()
    {
        using var s = new Session();
        // Outside zone 886 a valid countdown is not taken, and inside the zone a text with no
        // units is not taken either.
        s.Run("login 73 Adamantoise", "addon _ToDoList Firmament|0h 10m 0s");
        Assert.Empty(Plugin.C.Calibrations);
        s.Run("addon _ToDoList Firmament|soon", "zone 886");
        Assert.Empty(Plugin.C.Calibrations);

        // The objective line sits between the title and the countdown, so the countdown need not
        // be the second text. The wait lets over three seconds of real time pass before the
        // following update.
        s.Run("addon _ToDoList Firmament|Defeat 3 dragons|0h 10m 0s", "wait 3.1");
        var first = Plugin.C.Calibrations[73].NextFeteUtc;
        // The reading gives 600 s from the moment it was taken, and the range allows up to 5 s to
        // pass before this assertion.
        Assert.InRange(first - DateTime.UtcNow, TimeSpan.FromSeconds(595), TimeSpan.FromSeconds(600));
        Assert.Contains("\"WorldName\": \"Adamantoise\"", File.ReadAllText(Path.Combine(s.Folder, "pluginConfigs", "FeteTimer.json")));
        Assert.Contains("  Adamantoise | ", s.Run("/fetetimer", "draw"));

        // A reading about 80 s later than the stored prediction keeps the first time, while 15m,
        // some 300 s later, replaces it.
        s.Run("addon _ToDoList Firmament|0h 11m 20s", "wait 3.1");
        Assert.Equal(first, Plugin.C.Calibrations[73].NextFeteUtc);
        s.Run("addon _ToDoList Firmament|0h 15m 0s", "wait 3.1");
        Assert.InRange(Plugin.C.Calibrations[73].NextFeteUtc - first, TimeSpan.FromSeconds(300), TimeSpan.FromSeconds(310));
    }

    [Fact]
    public void InProgressLineShowsFeteNowAndStopsCalibration()
    {
        using var s = new Session();
        // Text saying a fête is in progress wins over the countdown beside it: the window and the
        // bar show now, and nothing is calibrated.
        var frame = s.Run("login 73 Adamantoise", "addon _ToDoList Firmament|Fête in progress|0h 10m 0s", "zone 886", "/fetetimer", "draw");
        Assert.Contains("Next fête: A fête is in progress now!", frame);
        Assert.Contains("[dtr] Fête: now", frame);
        Assert.Empty(Plugin.C.Calibrations);
    }

    [Theory]
    [InlineData("Running", true)]
    [InlineData("Ended", false)]
    public void RunningFateCountsAsInProgress(string state, bool inProgress)
    {
        using var s = new Session();
        // The addon carries only its title, so the fate state alone decides; the host parses the
        // state case-insensitively into FateState.
        var frame = s.Run("login 73 Adamantoise", "addon _ToDoList Firmament", $"fate {state}", "zone 886", "/fetetimer", "draw");
        Assert.Equal(inProgress, frame.Contains("A fête is in progress now!"));
        Assert.Equal(inProgress, frame.Contains("[dtr] Fête: now"));
    }

    [Fact]
    public void LeadAlertFiresOnceOnEnabledChannelsAndRearmsOnRecalibration()
    {
        using var s = new Session();
        // This turns chat off, so the alert here must reach only toast and sound.
        s.Run("ui config", "click Chat messages", "draw");
        var first = s.Run("login 73 Adamantoise", "addon _ToDoList Firmament|0h 1m 10s", "zone 886");
        Assert.Single(Regex.Matches(first, @"\[toast\] FeteTimer: Firmament fête in 1m"));
        Assert.Single(Regex.Matches(first, @"\[sound\] effect 1"));
        Assert.DoesNotContain("[chat]", first);
        // Later frames must not repeat the alert, but a fresh 4m reading fires it again.
        Assert.DoesNotContain("[toast]", s.Run("draw", "wait 0.2", "draw"));
        Assert.Contains("[toast] FeteTimer: Firmament fête in 3m", s.Run("addon _ToDoList Firmament|0h 4m 0s", "wait 3.1"));
    }

    [Fact]
    public void ServerInfoBarShowsCountdownAndOpensMainWindow()
    {
        using var s = new Session();
        Assert.DoesNotContain("[dtr]", s.Run("draw"));
        Assert.Contains("[dtr] Fête: 1m", s.Run("login 73 Adamantoise", "addon _ToDoList Firmament|0h 1m 10s", "zone 886", "draw"));
        Assert.Contains("== FeteTimer ==", s.Run("dtr", "draw"));
        // Unticking the bar option must remove the entry on the next frame.
        Assert.DoesNotContain("[dtr]", s.Run("ui config", "click Show countdown in Server Info bar", "draw"));
    }

    [Fact]
    public void TeleportPrefersLifestreamThenTeleporter()
    {
        using (var none = new Session())
            Assert.Contains("[Teleport to Firmament] (disabled)", none.Run("/fetetimer", "click Teleport to Firmament", "draw"));

        using var s = new Session();
        // With only Teleporter present it gets the call; once Lifestream is added as well,
        // Lifestream is used instead.
        Assert.Contains("[ipc] Teleport(70, 0)", s.Run("plugin Teleporter", "/fetetimer", "click Teleport to Firmament", "draw"));
        var both = s.Run("plugin Lifestream", "click Teleport to Firmament", "draw");
        Assert.Contains("[ipc] Lifestream.ExecuteCommand(\"Firmament\")", both);
        Assert.DoesNotContain("[ipc] Teleport", both);
    }

    [Fact]
    public void SettingsAreSavedAndTestAlertFiresEnabledChannels()
    {
        using var s = new Session();
        // Leads start as 300, 60, 0. Setting ##lead1 to 45 gives 300, 45, 0, removing lead0 leaves
        // 45, 0, and Add appends 0, giving the 45, 0, 0 asserted after the restart. The sound ID
        // -5 is expected to come back as 0.
        var frame = s.Run(
            "ui config", "click Dalamud notifications (toast)", "set ##lead1 45", "click removelead0", "click Add lead time",
            "set Sound effect ID -5", "click Test alert", "draw");
        Assert.Contains("[chat] [FeteTimer] Test alert", frame);
        Assert.Contains("[sound] effect 0", frame);
        Assert.DoesNotContain("[toast]", frame);

        s.Restart();
        var after = s.Run("ui config", "draw");
        Assert.Contains("[ ] Dalamud notifications (toast)", after);
        Assert.Contains("##lead0: 45  [-##removelead0]\n  ##lead1: 0  [-##removelead1]\n  ##lead2: 0  [-##removelead2]\n  [Add", after);
        Assert.Contains("Sound effect ID: 0", after);
    }

    [Fact]
    public void LogoutClearsTheSchedule()
    {
        using var s = new Session();
        s.Run("login 73 Adamantoise", "addon _ToDoList Firmament|0h 10m 0s", "zone 886", "/fetetimer");
        // Logout must drop both the world and the schedule, leaving the uncalibrated hint and no
        // bar entry.
        var frame = s.Run("logout", "draw");
        Assert.Contains("World: —  | Next fête: Visit the Firmament to calibrate.", frame);
        Assert.DoesNotContain("[dtr]", frame);
    }

    [Fact]
    public void SpanishClientGetsSpanishText()
    {
        using var s = new Session();
        // The language is set before login, and both the chat alert and the window text must come
        // out in Spanish.
        var frame = s.Run("lang es", "login 73 Adamantoise", "addon _ToDoList Firmament|0h 1m 10s", "zone 886", "/fetetimer", "draw");
        Assert.Contains("[chat] [FeteTimer] La fête del Firmament empieza en 1m", frame);
        Assert.Contains("Mundo: Adamantoise  | Próxima fête: 1m", frame);
    }
}
