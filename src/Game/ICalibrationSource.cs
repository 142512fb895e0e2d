using System;

namespace FeteTimer.Game;

/// <summary>
/// Provider-agnostic calibration boundary: sources report a next-Fete time with a
/// confidence, and separately whether a Fete is in progress.
/// </summary>
public interface ICalibrationSource
{
    /// <summary>
    /// On false, nextFeteUtc is default and confidence is None in both implementations shown.
    /// </summary>
    bool TryGetNextFeteUtc(DateTime nowUtc, out DateTime nextFeteUtc, out CalibrationConfidence confidence);

    /// <summary>
    /// ADVISORY only: is a Fete currently in progress per the game's own surfaces?
    /// Deliberately outside TryGetNextFeteUtc so confidence accounting and next-Fete
    /// calibration stay untouched by the in-progress read.
    /// </summary>
    bool IsFeteInProgress();

    string SourceName { get; }
}

public enum CalibrationConfidence
{
    /// <summary>
    /// Default enum value, so an uninitialized calibration reads as None.
    /// </summary>
    None,           // no calibration
    FateManagerOnly,
    AddonText       // the ToDo-List countdown text
}
