using System;

namespace FeteTimer.Game;

/// <summary>
/// Phase of a world's Fete schedule. In-progress is ADVISORY and deliberately
/// outside this pure math.
/// </summary>
public enum SchedulePhase
{
    Uncalibrated,
    CountingDown,
    Expired
}

/// <summary>
/// Pure static math on a per-world calibration: phase, countdown wording,
/// calibration construction. No I/O, no Dalamud, no state — unit test territory.
/// </summary>
public static class SchedulePredictor
{
    public static readonly TimeSpan ExpiredGrace = TimeSpan.FromSeconds(90);

    public static SchedulePhase EvaluatePhase(WorldCalibration? cal, DateTime nowUtc, out DateTime? nextFeteUtc)
    {
        if (cal == null)
        {
            nextFeteUtc = null;
            return SchedulePhase.Uncalibrated;
        }
        // A time that has passed by 90 seconds or less still counts as CountingDown, so a Fete
        // that started at 12:00:00 reads Expired only after 12:01:30.
        if (cal.Value.NextFeteUtc + ExpiredGrace < nowUtc)
        {
            nextFeteUtc = cal.Value.NextFeteUtc;
            return SchedulePhase.Expired;
        }
        nextFeteUtc = cal.Value.NextFeteUtc;
        return SchedulePhase.CountingDown;
    }

    public static WorldCalibration BuildCalibration(uint worldId, string worldName, DateTime nextFeteUtc,
        CalibrationConfidence conf, DateTime nowUtc)
        => new()
        {
            WorldId = worldId,
            WorldName = worldName,
            NextFeteUtc = nextFeteUtc,
            LastCalibratedUtc = nowUtc,
            Confidence = conf
        };

    /// <summary>
    /// Whole units are truncated, never rounded: 1h 59m 59.9s shows "1h 59m", and anything under
    /// one second, negative spans included, shows the localized "now".
    /// </summary>
    public static string FormatCountdown(TimeSpan remaining)
    {
        if (remaining.TotalSeconds < 1) return FeteTimer.Loc.Strings.Now;
        if (remaining.TotalDays >= 1)
        {
            int days = (int)remaining.TotalDays;
            return $"{days}d {remaining.Hours}h {remaining.Minutes}m";
        }
        if (remaining.TotalHours >= 1)
        {
            int hours = (int)remaining.TotalHours;
            return $"{hours}h {remaining.Minutes}m";
        }
        if (remaining.TotalMinutes >= 1)
        {
            int minutes = (int)remaining.TotalMinutes;
            return $"{minutes}m {remaining.Seconds}s";
        }
        return $"{remaining.Seconds}s";
    }
}
