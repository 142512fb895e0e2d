using System;
using System.Collections.Generic;
using FeteTimer.Game;

namespace FeteTimer.Alerts;

/// <summary>
/// Lead-time alerts per calibrated world, ONE fire per (world, scheduled instance, lead).
/// The dedupe key is the exact instance's tick plus the lead, so an instance at a
/// DIFFERENT tick can never suppress another instance's alert.
/// </summary>
internal sealed class AlertEngine
{
    /// <summary>
    /// Keys accumulate until a reset, and one entry is added per alert that fires.
    /// </summary>
    private readonly HashSet<(uint WorldId, long Ticks, int Lead)> fired = new();

    internal void Evaluate(uint worldId, DateTime nextFeteUtc, DateTime nowUtc)
    {
        double remaining = (nextFeteUtc - nowUtc).TotalSeconds;
        foreach (int lead in Plugin.C.LeadTimesSeconds)
        {
            // Every lead whose threshold has already passed fires in the same call, so a late
            // first evaluation can fire several alerts at once.
            if (remaining > lead) continue;
            // Including the tick means a recalibration to a new time, even one second different,
            // re-arms every lead for that world.
            var key = (worldId, nextFeteUtc.Ticks, lead);
            if (fired.Contains(key)) continue;

            // Lead 0 or under, or less than one second left, gives the "starting now" wording;
            // otherwise the text uses the actual time remaining, not the lead.
            string msg = lead <= 0 || (nextFeteUtc - nowUtc).TotalSeconds < 1
                ? Loc.Strings.AlertStartingNow
                : Loc.Strings.AlertIn(SchedulePredictor.FormatCountdown(nextFeteUtc - nowUtc));
            AlertChannels.FireAllEnabled(Loc.Strings.AlertTitle, msg);
            Plugin.Telemetry?.Log($"alert fired world={worldId} lead={lead}s fete={nextFeteUtc:u} msg=\"{msg}\"");
            fired.Add(key);
        }
    }

    /// <summary>
    /// Needed after a world's calibration is cleared so that entries for that world stop building
    /// up.
    /// </summary>
    internal void ResetWorld(uint worldId) => fired.RemoveWhere(k => k.WorldId == worldId);
    internal void ResetAll() => fired.Clear();
}
