using System;
using System.Text.RegularExpressions;
using Dalamud.Memory;
using FFXIVClientStructs.FFXIV.Component.GUI;

namespace FeteTimer.Game;

/// <summary>
/// Calibration provider reading the `_ToDoList` addon. The read walks ALL text nodes
/// of the loaded addon, parses the "Xd Xh Xm Xs" countdown, and fails SOFT
/// (returns false) on any error.
/// </summary>
public sealed class ToDoListCalibrationSource : ICalibrationSource
{
    public string SourceName => "todolist";

    private const string AddonName = "_ToDoList";
    /// <summary>
    /// The value 0 switches to a search for the first text node that parses as a countdown, rather
    /// than a fixed node lookup.
    /// </summary>
    private const uint CountdownNodeId = 0; // 0 = find via countdown-pattern search
    private const string InProgressMarker = "in progress";

    /// <summary>
    /// Is a Fete in progress per the loaded _ToDoList? Same soft read discipline as
    /// TryGetNextFeteUtc (visible-guard, never throws).
    /// </summary>
    public bool IsFeteInProgress()
    {
        try { return ScanForInProgress(); }
        catch (Exception ex)
        {
            Plugin.Logger.Debug("[FeteTimer] ToDoList in-progress read failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// A hidden or unloaded addon counts as "not in progress"; the match is a case-insensitive
    /// substring test on every text node.
    /// </summary>
    private static unsafe bool ScanForInProgress()
    {
        var ptr = Plugin.GameGui.GetAddonByName<AtkUnitBase>(AddonName);
        if (ptr == null || !ptr->IsVisible) return false;
        bool found = false;
        NodeWalker.WalkTextNodes(ptr, (id, text) =>
        {
            // The walk cannot stop early, so the flag keeps later nodes from doing the check
            // again.
            if (!found && text.IndexOf(InProgressMarker, StringComparison.OrdinalIgnoreCase) >= 0) found = true;
        });
        return found;
    }

    // Matches number + unit tokens such as "4d 11h 49m 14s", "0h 2m 34s", "0h 33s"; a unit letter
    // that runs on into a word ("3 dragons") is no unit.
    private static readonly Regex TokenRegex = new(@"(\d+)\s*([dhms])(?!\p{L})", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public bool TryGetNextFeteUtc(DateTime nowUtc, out DateTime nextFeteUtc, out CalibrationConfidence confidence)
    {
        nextFeteUtc = default;
        confidence = CalibrationConfidence.None;
        try
        {
            string? text = ReadCountdownText(CountdownNodeId);
            // Text that cannot be parsed, or is missing, leaves both out values at their defaults.
            if (!TryParseCountdown(text, out var span)) return false;
            // The deadline is now plus the remaining span: with now 10:00:00 and text "0h 2m 34s",
            // the result is 10:02:34.
            nextFeteUtc = nowUtc + span;
            confidence = CalibrationConfidence.AddonText;
            return true;
        }
        catch (Exception ex)
        {
            Plugin.Logger.Debug("[FeteTimer] ToDoList calibration read failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>Parse "4d 11h 49m 14s" style countdown. Rejects zero and garbage.</summary>
    internal static bool TryParseCountdown(string? text, out TimeSpan span)
    {
        span = default;
        if (string.IsNullOrWhiteSpace(text)) return false;

        var matches = TokenRegex.Matches(text);
        if (matches.Count == 0) return false;

        int d = 0, h = 0, m = 0, s = 0;
        foreach (Match mt in matches)
        {
            // Digit runs that overflow int are skipped, not treated as a failure.
            if (!int.TryParse(mt.Groups[1].Value, out int n)) continue;
            char unit = char.ToLowerInvariant(mt.Groups[2].Value[0]);
            switch (unit)
            {
                // When a unit repeats, the last value wins; units that are absent stay zero.
                case 'd': d = n; break;
                case 'h': h = n; break;
                case 'm': m = n; break;
                case 's': s = n; break;
            }
        }
        // The TimeSpan constructor normalizes overflow, so "90m" becomes 1h 30m.
        span = new TimeSpan(d, h, m, s);
        // An all-zero countdown is rejected, so "0h 0m 0s" never calibrates.
        return span > TimeSpan.Zero;
    }

    /// <summary>Read text from the loaded _ToDoList addon (live read every poll cycle).</summary>
    private static unsafe string? ReadCountdownText(uint nodeId)
    {
        var ptr = Plugin.GameGui.GetAddonByName<AtkUnitBase>(AddonName);
        // A loaded but hidden addon counts as unreadable; this matches the in-progress scan.
        if (ptr == null || !ptr->IsVisible) return null;

        if (nodeId != 0)
        {
            var node = ptr->GetTextNodeById(nodeId);
            if (node == null || !node->NodeText.StringPtr.HasValue) return null;
            return MemoryHelper.ReadSeStringNullTerminated((nint)node->NodeText.StringPtr.Value).TextValue;
        }

        // Walk ALL text nodes and pick the first that parses as a countdown.
        string? found = null;
        // The first match in walk order is used, so any earlier node that looks like a countdown
        // takes precedence.
        NodeWalker.WalkTextNodes(ptr, (id, text) =>
        {
            // The same parser is used here as for the final read, so the text returned always
            // parses.
            if (found == null && TryParseCountdown(text, out _)) found = text;
        });
        return found;
    }
}
