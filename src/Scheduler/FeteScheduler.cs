using System;
using Dalamud.Plugin.Services;
using ECommons;
using ECommons.DalamudServices;
using ECommons.GameHelpers;
using FeteTimer.Alerts;
using FeteTimer.Game;

namespace FeteTimer.Scheduler;

internal static class FeteScheduler
{
    // --- public state ---

    internal static SchedulePhase CurrentPhase { get; private set; } = SchedulePhase.Uncalibrated;
    internal static string CurrentWorldName { get; private set; } = string.Empty;
    internal static DateTime? NextFeteUtc { get; private set; }
    internal static bool InProgress { get; private set; }
    internal static uint CurrentWorldId { get; private set; }

    // --- private state ---

    private static CalibrationSourceChain? Source;
    private static AlertEngine? Alerts;
    /// <summary>
    /// uint.MaxValue acts as a sentinel, so the first tick always loads the world name.
    /// </summary>
    private static uint cachedWorldId = uint.MaxValue;
    private static long lastCalibrateTick;

    // Two sources read the same upper sky rank via different routes and may be a
    // second or two apart — fêtes recur on a 2h interval, so ignore minor jitter.
    private const double CalibrationToleranceSeconds = 90;

    internal static void Init()
    {
        Source = new CalibrationSourceChain();
        Alerts = new AlertEngine();
        lastCalibrateTick = 0;
    }

    internal static void Tick()
    {
        var player = Player.Object;
        // Nothing updates while a loading screen is up or there is no player. Phase and alerts
        // keep their last values.
        if (!GenericHelpers.IsScreenReady() || player is null) return;

        var world = player.CurrentWorld;
        CurrentWorldId = world.RowId;
        // The name lookup runs only on a world change, not on every frame.
        if (world.RowId != cachedWorldId)
        {
            cachedWorldId = world.RowId;
            CurrentWorldName = world.Value.Name.ExtractText();
        }

        var inZone = FirmamentZone.IsInFirmament(Plugin.ClientState.TerritoryType);

        if (!inZone)
        {
            InProgress = false;
        }
        else if (Environment.TickCount64 - lastCalibrateTick > 3000)
        {
            lastCalibrateTick = Environment.TickCount64;

            var fetePresent = Source?.IsFeteInProgress() ?? false;
            InProgress = fetePresent;

            // No calibration runs while a fête is underway. The estimate needs to point at the
            // next fête, not the current one.
            if (!fetePresent)
                TryCalibrate(CurrentWorldId, CurrentWorldName);
        }

        RunAlerts(CurrentWorldId);
    }

    private static void TryCalibrate(uint worldId, string worldName)
    {
        if (Source is not null && Source.TryGetNextFeteUtc(DateTime.UtcNow, out var nextFete, out var confidence))
        {
            // Different read paths can produce estimates that differ by a second or two;
            // only rewrite the stored value when the difference is meaningful, so we don't
            // reset the alert latch and replay chat alerts for a fête whose time was only
            // refined slightly.
            if (Plugin.C.Calibrations.TryGetValue(worldId, out var existing) && Math.Abs((existing.NextFeteUtc - nextFete).TotalSeconds) <= CalibrationToleranceSeconds)
                return;

            var entry = SchedulePredictor.BuildCalibration(worldId, worldName, nextFete, confidence, DateTime.UtcNow);
            Plugin.C.Calibrations[worldId] = entry;
            Plugin.C.Save();
            // The alert latch for this world is reset only when a new time is stored. Lead alerts
            // then fire again for that time.
            Alerts?.ResetWorld(worldId);
            Plugin.Logger.Info($"FeteTimer: calibrated {worldName} ({worldId}): next fête {entry.NextFeteUtc:u} ({entry.Confidence})");
            Plugin.Telemetry?.Log($"calibrated {worldName}: {entry.NextFeteUtc:u} ({entry.Confidence})");
        }
        else
        {
            Plugin.Logger.Debug($"FeteTimer: calibration attempt for {worldName} ({worldId}) found no source");
            Plugin.Telemetry?.Log("calibration attempt: no source");
        }
    }

    private static void RunAlerts(uint worldId)
    {
        if (InProgress)
        {
            // While a fête is underway, the countdown is cleared and lead alerts are skipped.
            // CurrentPhase keeps its previous value.
            NextFeteUtc = null;
            Plugin.Telemetry?.Snapshot(() => $"phase=InProgress world={CurrentWorldName}", 1000);
            return;
        }

        WorldCalibration? entry = Plugin.C.Calibrations.TryGetValue(worldId, out var e) ? e : null;
        CurrentPhase = SchedulePredictor.EvaluatePhase(entry, DateTime.UtcNow, out var next);
        NextFeteUtc = next;
        Plugin.Telemetry?.Snapshot(() => $"phase={CurrentPhase} world={CurrentWorldName} next={NextFeteUtc:u}", 1000);

        // Lead alerts only run while counting down to a known fête.
        if (CurrentPhase != SchedulePhase.CountingDown)
            return;

        // entry is non-null here because CountingDown is only reached with a stored calibration.
        // That depends on EvaluatePhase returning Uncalibrated for null.
        Alerts?.Evaluate(worldId, entry!.Value.NextFeteUtc, DateTime.UtcNow);
    }

    internal static void Reset()
    {
        CurrentPhase = SchedulePhase.Uncalibrated;
        NextFeteUtc = null;
        InProgress = false;
        CurrentWorldId = 0;
        CurrentWorldName = string.Empty;
        // Restoring the sentinel makes the next Tick reload the world name.
        cachedWorldId = uint.MaxValue;
        lastCalibrateTick = 0;
        Alerts?.ResetAll();
    }
}
