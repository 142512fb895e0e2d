/*
 * Draws the settings window as a fixed sequence of sections. Each section reads a value from
 * Plugin.C and shows an ImGui control, then writes and saves only when that control reports a
 * change. Every edit is saved at once, so there is no apply button and no pending state between
 * frames. Appearance settings go to the shared theme editor instead of Plugin.C.
 */
using System;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface.Utility.Raii;
using Dalamud.Interface.Windowing;
using FeteTimer.Alerts;
using FeteTimer.Loc;
using BelnoNex.UI;

namespace FeteTimer.Windows;

public class ConfigWindow : Window, IDisposable
{
    /// <summary>
    /// Text after ### is the ImGui id. The title can therefore switch language without ImGui
    /// treating it as a new window and losing its position and size.
    /// </summary>
    public ConfigWindow(Configuration configuration) : base(Strings.SettingsTitle + "###FeteTimerConfig")
    {
        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(340, 300),
            MaximumSize = new Vector2(700, 900),
        };
    }

    public void Dispose() { }

    public override void Draw()
    {
        DrawChannels();
        ImGui.Separator();
        DrawLeadTimes();
        ImGui.Separator();
        DrawSound();
        ImGui.Separator();
        DrawAppearance();
        ImGui.Separator();
        DrawDeveloperSection();
        ImGui.Spacing();
        DrawDisclaimer();
    }

    private void DrawChannels()
    {
        ImGui.TextDisabled(Strings.HdrAlertChannels);

        var chat = Plugin.C.ChatEnabled;
        // Checkbox returns true only on the frame the user toggles it, which keeps Save from
        // running every frame.
        if (ImGui.Checkbox(Strings.ChkChat, ref chat)) { Plugin.C.ChatEnabled = chat; Plugin.C.Save(); }

        var toast = Plugin.C.ToastEnabled;
        if (ImGui.Checkbox(Strings.ChkToast, ref toast)) { Plugin.C.ToastEnabled = toast; Plugin.C.Save(); }

        var sound = Plugin.C.SoundEnabled;
        if (ImGui.Checkbox(Strings.ChkSound, ref sound)) { Plugin.C.SoundEnabled = sound; Plugin.C.Save(); }

        var dtr = Plugin.C.DtrEnabled;
        if (ImGui.Checkbox(Strings.ChkDtr, ref dtr)) { Plugin.C.DtrEnabled = dtr; Plugin.C.Save(); }
    }

    private void DrawLeadTimes()
    {
        ImGui.TextDisabled(Strings.HdrLeadTimes);
        ImGui.SameLine();
        ImGui.TextDisabled("(?)");
        if (ImGui.IsItemHovered()) ImGui.SetTooltip(Strings.LeadTimesTooltip);

        // Removal waits until after the loop so the list is not shortened while its indices are
        // still being drawn. At most one entry is removed per frame.
        int removeIndex = -1;
        for (var i = 0; i < Plugin.C.LeadTimesSeconds.Count; i++)
        {
            var sec = Plugin.C.LeadTimesSeconds[i];
            ImGui.SetNextItemWidth(120f);
            // The ## suffix gives each row a unique hidden id, since every input has an empty
            // visible label.
            if (ImGui.InputInt($"##lead{i}", ref sec)) { Plugin.C.LeadTimesSeconds[i] = sec; Plugin.C.Save(); }
            ImGui.SameLine();
            if (ImGui.Button($"-##removelead{i}")) removeIndex = i;
        }

        if (removeIndex >= 0) { Plugin.C.LeadTimesSeconds.RemoveAt(removeIndex); Plugin.C.Save(); }

        if (ImGui.Button(Strings.BtnAddLead))
        {
            // New entries start at 0, which the tooltip describes as alerting at the start of the
            // fête.
            Plugin.C.LeadTimesSeconds.Add(0);
            Plugin.C.Save();
        }
    }

    private void DrawSound()
    {
        ImGui.TextDisabled(Strings.HdrSound);

        var id = (int)Plugin.C.SoundEffectId;
        ImGui.SetNextItemWidth(120f);
        // Negative input is clamped before the cast to uint, so typing -5 stores 0 instead of a
        // wrapped large value.
        if (ImGui.InputInt(Strings.LblSoundId, ref id)) { Plugin.C.SoundEffectId = (uint)Math.Max(0, id); Plugin.C.Save(); }
        ImGui.SameLine();
        if (ImGui.Button(Strings.BtnTestSound))
            AlertChannels.FireSound();

        if (ImGui.Button(Strings.BtnTestAlert))
            AlertChannels.FireAllEnabled(Strings.AlertTitle, Strings.TestAlertMessage);
    }

    private static void DrawAppearance()
    {
        ImGui.TextDisabled(Strings.HdrAppearance);
        ImGui.TextColored(HubStyle.Faint, Strings.AppearanceDesc);
        ImGui.Spacing();
        HubThemeEditor.Draw(Plugin.ThemeConfig);
    }

    private void DrawDeveloperSection()
    {
        // While the header is collapsed, which is ImGui's default, the whole section is skipped.
        if (!ImGui.CollapsingHeader(Strings.HdrDeveloper)) return;
        ImGui.TextDisabled(Strings.DevDesc);
        var dev = Plugin.C.DevLog;
        if (ImGui.Checkbox(Strings.ChkDevLog, ref dev)) { Plugin.C.DevLog = dev; Plugin.C.Save(); }
        var url = Plugin.C.DevLogUrl;
        // The buffer is limited to 256 bytes, so a longer URL cannot be typed here.
        if (ImGui.InputText(Strings.LblDevUrl, ref url, 256)) { Plugin.C.DevLogUrl = url; Plugin.C.Save(); }
        ImGui.TextDisabled(Strings.DevUrlExample);
    }

    private void DrawDisclaimer()
    {
        using (ImRaii.PushColor(ImGuiCol.Text, HubStyle.Faint))
            ImGui.TextWrapped(Strings.Disclaimer);
    }
}
