using System;
using FFXIVClientStructs.FFXIV.Client.Game.Fate;

namespace FeteTimer.Game;

/// <summary>
/// Reads the game's FateManager to report whether a Fete is in progress.
/// It never supplies a next-Fete time: <see cref="TryGetNextFeteUtc"/> always
/// returns false with no confidence.
/// </summary>
public sealed class FateManagerCalibrationSource : ICalibrationSource
{
    public string SourceName => "fatemanager";

    // No next-Fete time is available from this source.
    public bool TryGetNextFeteUtc(DateTime nowUtc, out DateTime nextFeteUtc, out CalibrationConfidence confidence)
    {
        nextFeteUtc = default;
        confidence = CalibrationConfidence.None;
        return false;
    }

    /// <summary>
    /// Never throws: any failure reading game memory is logged at debug level and reported as "not
    /// in progress".
    /// </summary>
    public bool IsFeteInProgress()
    {
        try
        {
            return TryReadActiveFete();
        }
        catch (Exception ex)
        {
            Plugin.Logger.Debug("[FeteTimer] FateManager in-progress read failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// True only when a current fate exists, its state is Running, and both start epoch and duration
    /// are positive.
    /// </summary>
    private static unsafe bool TryReadActiveFete()
    {
        var fm = FateManager.Instance();
        // Returns false when the manager has no instance rather than dereferencing a null pointer.
        if (fm == null) return false;

        // The current fate must be in the expected state and carry a start time and duration.
        var f = fm->CurrentFate;
        if (f == null)
        {
            return false;
        }
        if (f->State != FateState.Running)
        {
            return false;
        }
        if (f->StartTimeEpoch <= 0 || f->Duration <= 0)
        {
            return false;
        }
        return true;
    }
}
