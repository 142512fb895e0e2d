using System;

namespace FeteTimer.Game;

public sealed class CalibrationSourceChain : ICalibrationSource
{
    private readonly ToDoListCalibrationSource primary = new();
    private readonly FateManagerCalibrationSource fallback = new();

    public string SourceName => "chain(todolist→fatemanager)";

    public bool TryGetNextFeteUtc(DateTime nowUtc, out DateTime nextFeteUtc, out CalibrationConfidence confidence)
    {
        // When the primary fails, its out values are thrown away, because the fallback call below
        // overwrites both of them.
        if (this.primary.TryGetNextFeteUtc(nowUtc, out nextFeteUtc, out confidence))
            return true;

        return this.fallback.TryGetNextFeteUtc(nowUtc, out nextFeteUtc, out confidence);
    }

    public bool IsFeteInProgress()
        => this.primary.IsFeteInProgress() || this.fallback.IsFeteInProgress();
}
