/*
 * Draws the main window from state that FeteScheduler updates each tick and from the stored
 * per-world calibrations; it reads but does not change them. The header shows the current world
 * and the next fête, the table lists every calibrated world, and the button hands travel to
 * Plugin.Teleport.
 */
using System;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface.Utility.Raii;
using Dalamud.Interface.Windowing;
using FeteTimer.Game;
using FeteTimer.Loc;
using FeteTimer.Scheduler;
using BelnoNex.UI;

namespace FeteTimer.Windows;

public class MainWindow : Window, IDisposable
{
    public MainWindow(Configuration configuration) : base("FeteTimer###FeteTimerMain")
    {
        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(360, 200),
            MaximumSize = new Vector2(900, 1200),
        };
    }

    public void Dispose() { }

    public override void Draw()
    {
        DrawHeader();
        ImGui.Separator();
        DrawRestGapLine();
        ImGui.Spacing();
        DrawCalibrationsTable();
        ImGui.Spacing();
        DrawTeleportButton();
    }

    private void DrawHeader()
    {
        var currentWorld = FeteScheduler.CurrentWorldName;
        var phase = FeteScheduler.CurrentPhase;
        var nextFete = FeteScheduler.NextFeteUtc;

        // World line
        ImGui.TextUnformatted(Strings.WorldLine(string.IsNullOrEmpty(currentWorld) ? "—" : currentWorld));

        // Phase indicator
        ImGui.SameLine();
        // Priority order: a detected fête wins, then a countdown when the phase is CountingDown
        // and a time is known, then the Expired hint. Any other phase asks the user to calibrate.
        // For example, CountingDown with a null NextFeteUtc falls through to the calibrate hint.
        var nextFeteText = FeteScheduler.InProgress ? Strings.InProgress :
            phase == SchedulePhase.CountingDown && nextFete.HasValue
                ? SchedulePredictor.FormatCountdown(nextFete.Value - DateTime.UtcNow)
                : phase == SchedulePhase.Expired ? Strings.ExpiredHint : Strings.CalibrateHint;
        ImGui.TextUnformatted($"| {Strings.NextFeteLabel}: {nextFeteText}");
    }

    private void DrawRestGapLine()
    {
        using (ImRaii.PushColor(ImGuiCol.Text, HubStyle.Faint))
            ImGui.TextWrapped(Strings.RestGapInfo);
    }

    private void DrawCalibrationsTable()
    {
        using var table = ImRaii.Table("##calibrations", 4,
            ImGuiTableFlags.Borders | ImGuiTableFlags.RowBg | ImGuiTableFlags.SizingStretchProp);
        if (!table) return;

        ImGui.TableSetupColumn(Strings.ColWorld);
        ImGui.TableSetupColumn(Strings.ColNextLocal);
        ImGui.TableSetupColumn(Strings.ColConfidence);
        ImGui.TableSetupColumn(Strings.ColLastCalibrated);
        ImGui.TableHeadersRow();

        // Rows cover every world ever calibrated, not only the current one, in the dictionary's
        // enumeration order.
        foreach (var entry in Plugin.C.Calibrations.Values)
        {
            ImGui.TableNextRow();
            ImGui.TableNextColumn();
            ImGui.TextUnformatted(entry.WorldName);
            ImGui.TableNextColumn();
            // Times are stored in UTC and converted to the machine's local zone here; the g format
            // gives a short date and a short time.
            ImGui.TextUnformatted(entry.NextFeteUtc.ToLocalTime().ToString("g"));
            ImGui.TableNextColumn();
            ImGui.TextUnformatted(entry.Confidence.ToString());
            ImGui.TableNextColumn();
            ImGui.TextUnformatted(entry.LastCalibratedUtc.ToLocalTime().ToString("g"));
        }
    }

    private void DrawTeleportButton()
    {
        // The using var keeps the button disabled until the method returns, so it is greyed out
        // when no backend is installed. Its result is ignored because the backends log or announce
        // their own failures.
        using var disabled = ImRaii.Disabled(!Plugin.Teleport.Installed);
        if (ImGui.Button(Strings.TeleportButton))
            Plugin.Teleport.TryTeleportToFirmament();
    }
}
