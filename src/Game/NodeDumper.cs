using System;
using System.Text;
using Dalamud.Game.Addon.Lifecycle.AddonArgTypes;
using FFXIVClientStructs.FFXIV.Component.GUI;

namespace FeteTimer.Game;

/// <summary>
/// One-shot developer diagnostic: walks an addon's node tree and logs every text node's
/// id + decoded text, marking the ones that parse as a countdown.
/// Purely read-only / informational — it changes no state and arms nothing.
/// </summary>
internal static class NodeDumper
{
    /// <summary>
    /// Logs either one multi-line block or a single "not found" line; any exception is logged as a
    /// warning, never rethrown.
    /// </summary>
    internal static unsafe void Dump(string addonName)
    {
        try
        {
            var ptr = Plugin.GameGui.GetAddonByName<AtkUnitBase>(addonName);
            if (ptr == null)
            {
                Plugin.Logger.Information($"[FeteTimer] dump: addon '{addonName}' not found / not loaded.");
                return;
            }
            var sb = new StringBuilder();
            sb.AppendLine($"[FeteTimer] text nodes of '{addonName}' (visible={ptr->IsVisible}):");
            int count = 0;
            NodeWalker.WalkTextNodes(ptr, (id, text) =>
            {
                // Whitespace-only nodes are skipped, so they neither count toward the total nor
                // show up in the output.
                if (string.IsNullOrWhiteSpace(text)) return;
                count++;
                var hit = ToDoListCalibrationSource.TryParseCountdown(text, out var parsed) ? $"   <== parses as countdown ({parsed})" : string.Empty;
                // Newlines are escaped so each node stays on one log line.
                sb.AppendLine($"  node {id}: \"{text.Replace("\n", "\\n")}\"{hit}");
            });
            if (count == 0) sb.AppendLine("  (no non-empty text nodes found)");
            Plugin.Logger.Information(sb.ToString());
        }
        catch (Exception ex)
        {
            Plugin.Logger.Warning(ex, "[FeteTimer] dump failed");
        }
    }
}
