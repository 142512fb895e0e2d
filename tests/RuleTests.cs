/*
 * Checks the pure rules beneath the job tests directly, with no host: countdown parsing, countdown
 * formatting, the phase of a stored fête time, and the repair of loaded settings.
 */
using System;
using FeteTimer.Game;
using FeteTimer.Loc;
using Xunit;

namespace FeteTimer.Tests;

/// <summary>The rules the jobs rest on that the job tests do not reach.</summary>
public class RuleTests
{
    /// <summary>
    /// Units may come in any order and a repeated unit keeps its last value. A minutes value over
    /// 59 still counts in full, a seconds value too large to fit adds nothing, and an all-zero or
    /// unitless text is rejected.
    /// </summary>
    [Theory]
    [InlineData("4d 11h 49m 14s", "4.11:49:14")]
    [InlineData("14s 2m", "00:02:14")]
    [InlineData("1h 3h", "03:00:00")]
    [InlineData("90m", "01:30:00")]
    [InlineData("1m 99999999999s", "00:01:00")]
    [InlineData("0h 0m 0s", null)]
    [InlineData("soon", null)]
    public void TryParseCountdownReadsUnitsAndRejectsZeroAndGarbage(string text, string? expected)
    {
        Assert.Equal(expected is not null, ToDoListCalibrationSource.TryParseCountdown(text, out var span));
        if (expected is not null) Assert.Equal(TimeSpan.Parse(expected), span);
    }

    [Fact]
    public void FormatCountdownTruncatesEachRange()
    {
        // Each range drops the finer units and rounds down: 7199.9 s shows 1h 59m, not 2h.
        // Anything under one second, negative values included, shows Now.
        Assert.Equal("1d 2h 3m", SchedulePredictor.FormatCountdown(new TimeSpan(1, 2, 3, 59)));
        Assert.Equal("1h 59m", SchedulePredictor.FormatCountdown(TimeSpan.FromSeconds(7199.9)));
        Assert.Equal("4m 30s", SchedulePredictor.FormatCountdown(TimeSpan.FromSeconds(270.9)));
        Assert.Equal("45s", SchedulePredictor.FormatCountdown(TimeSpan.FromSeconds(45.9)));
        Assert.Equal(Strings.Now, SchedulePredictor.FormatCountdown(TimeSpan.FromSeconds(0.9)));
        Assert.Equal(Strings.Now, SchedulePredictor.FormatCountdown(TimeSpan.FromSeconds(-5)));
    }

    [Fact]
    public void EvaluatePhaseKeepsCountingDownForNinetySecondsPastTheFete()
    {
        var fete = DateTime.UtcNow;
        var calibration = new WorldCalibration { NextFeteUtc = fete };
        // The fête moment plus 90 s still counts down; one more second gives Expired and still
        // reports the stored time.
        Assert.Equal(SchedulePhase.CountingDown, SchedulePredictor.EvaluatePhase(calibration, fete.AddSeconds(90), out _));
        Assert.Equal(SchedulePhase.Expired, SchedulePredictor.EvaluatePhase(calibration, fete.AddSeconds(91), out var next));
        Assert.Equal(fete, next);
        Assert.Equal(SchedulePhase.Uncalibrated, SchedulePredictor.EvaluatePhase(null, fete, out _));
    }

    [Fact]
    public void InitializeRepairsNullListsAndRefillsOnlyVersionZero()
    {
        // Null lists get defaults. A version-0 file has its leads refilled, chat turned back on
        // and its version raised to 1, but an emptied list at the default version stays empty.
        var nulls = new Configuration { LeadTimesSeconds = null!, Calibrations = null! };
        nulls.Initialize(null!);
        Assert.Equal(new[] { 300, 60, 0 }, nulls.LeadTimesSeconds);
        Assert.Empty(nulls.Calibrations);

        var old = new Configuration { Version = 0, LeadTimesSeconds = new(), ChatEnabled = false };
        old.Initialize(null!);
        Assert.Equal(new[] { 300, 60, 0 }, old.LeadTimesSeconds);
        Assert.True(old.ChatEnabled);
        Assert.Equal(1, old.Version);

        var emptied = new Configuration { LeadTimesSeconds = new() };
        emptied.Initialize(null!);
        Assert.Empty(emptied.LeadTimesSeconds);
    }
}
