/*
 * Draws the in-game ElveTec theme panel and writes every edit straight into the
 * HubThemeConfigService it is given. Draw handles the master switch first and returns early when
 * it is off; otherwise it shows collapsible colour and geometry sections, each listing the
 * HubStyle options with an optional per-key reset, then a global reset and an override count.
 * Every helper returns whether it changed something, and Draw ORs these results together so a
 * single true reaches the caller.
 */
using System;
using System.Numerics;
using Dalamud.Bindings.ImGui;

namespace BelnoNex.UI;

/// <summary>
/// The in-game settings panel for the ElveTec theme.
/// </summary>
public static class HubThemeEditor
{
    /// <summary>Draws the editor. Returns true if anything changed, so the caller can repaint.</summary>
    public static bool Draw(HubThemeConfigService config)
    {
        // Accumulates across the whole panel, so one edit anywhere in a frame makes Draw return
        // true.
        var changed = false;

        var enabled = config.Current.Enabled;
        // The checkbox edits a local copy, and the value is copied back and saved only when ImGui
        // reports a click.
        if (ImGui.Checkbox("Use the ElveTec theme", ref enabled))
        {
            config.Current.Enabled = enabled;
            config.Save();
            changed = true;
        }

        Help("Off leaves every window in your own Dalamud style.\nThe setting is shared, so it applies to every ElveTec plugin at once.");

        // Tests the local value, so unticking hides the rest of the panel in the same frame.
        if (!enabled)
            return changed;

        ImGui.Spacing();

        // Text after ### is the ImGui ID, so the count in the visible label can change without
        // resetting the header's open state.
        if (ImGui.CollapsingHeader($"Colours ({HubStyle.Colors.Count})###hubthemecolors"))
            changed |= DrawColors(config);

        if (ImGui.CollapsingHeader($"Geometry ({HubStyle.Floats.Count + HubStyle.Vectors.Count})###hubthemegeom"))
            changed |= DrawGeometry(config);

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        if (ImGui.Button("Reset all"))
        {
            config.ClearAll();
            changed = true;
        }

        ImGui.SameLine();
        // Sums both dictionaries. For example, two palette entries and three style entries give "5
        // override(s)".
        ImGui.TextColored(HubStyle.Faint, $"{config.Current.StyleOverrides.Count + config.Current.Palette.Count} override(s) · {config.FilePath}");

        return changed;
    }

    /// <summary>Indents everything drawn until it is disposed.</summary>
    private readonly struct Indent : IDisposable
    {
        /// <summary>
        /// Pairs ImGui.Indent with ImGui.Unindent through a using declaration, so the indent is
        /// undone when the helper returns, even if drawing throws.
        /// </summary>
        public Indent() => ImGui.Indent();
        public void Dispose() => ImGui.Unindent();
    }

    private static bool DrawColors(HubThemeConfigService config)
    {
        var changed = false;

        using var indent = new Indent();

        foreach (var opt in HubStyle.Colors)
        {
            // The widget starts from HubStyle.Resolve each frame, and the config is written only
            // when ColorEdit4 reports an edit.
            var value = HubStyle.Resolve(opt);

            // NoInputs hides the numeric fields and leaves only the swatch with its picker, which
            // includes an alpha bar.
            if (ImGui.ColorEdit4($"{opt.Label}###{opt.Key}", ref value,
                    ImGuiColorEditFlags.NoInputs | ImGuiColorEditFlags.AlphaBar | ImGuiColorEditFlags.AlphaPreviewHalf))
            {
                config.SetColor(opt.Key, value);
                changed = true;
            }

            if (config.Current.StyleOverrides.ContainsKey(opt.Key))
            {
                ImGui.SameLine();
                if (ImGui.SmallButton($"Reset###reset{opt.Key}"))
                {
                    config.Clear(opt.Key);
                    changed = true;
                }
            }

            ImGui.SameLine();
            ImGui.TextColored(HubStyle.Faint, opt.ColorName);

            if (!string.IsNullOrEmpty(opt.Description))
                Help(opt.Description);
        }

        return changed;
    }

    private static bool DrawGeometry(HubThemeConfigService config)
    {
        var changed = false;

        using var indent = new Indent();

        foreach (var opt in HubStyle.Vectors)
        {
            var value = HubStyle.Resolve(opt);

            // Drag speed 0.25 means 8 pixels of mouse movement change a component by 2. Values are
            // clamped to 0..40, and "%.0f" shows whole numbers even though fractions are stored.
            if (ImGui.DragFloat2($"{opt.Label}###{opt.Key}", ref value, 0.25f, 0f, 40f, "%.0f"))
            {
                config.SetVector2(opt.Key, value);
                changed = true;
            }

            changed |= ResetButton(config, opt.Key);

            if (!string.IsNullOrEmpty(opt.Description))
                Help(opt.Description);
        }

        foreach (var opt in HubStyle.Floats)
        {
            var value = HubStyle.Resolve(opt);

            // Unlike the vectors, each float option supplies its own Min and Max, and the value is
            // shown to one decimal place.
            if (ImGui.DragFloat($"{opt.Label}###{opt.Key}", ref value, 0.1f, opt.Min, opt.Max, "%.1f"))
            {
                config.SetFloat(opt.Key, value);
                changed = true;
            }

            changed |= ResetButton(config, opt.Key);

            if (!string.IsNullOrEmpty(opt.Description))
                Help(opt.Description);
        }

        return changed;
    }

    /// <summary>
    /// Offered only when there is something to reset, so the common case, which is
    /// "I have changed nothing", stays visually quiet.
    /// </summary>
    private static bool ResetButton(HubThemeConfigService config, string key)
    {
        // Returns true only when the button is clicked, so calling it every frame does not mark
        // the panel as changed.
        if (!config.Current.StyleOverrides.ContainsKey(key))
            return false;

        ImGui.SameLine();
        if (ImGui.SmallButton($"Reset###reset{key}"))
        {
            config.Clear(key);
            return true;
        }

        return false;
    }

    private static void Help(string text)
    {
        ImGui.SameLine();
        ImGui.TextColored(HubStyle.Faint, "(?)");
        // IsItemHovered refers to the "(?)" text just drawn, so the tooltip appears only while the
        // marker is hovered.
        if (ImGui.IsItemHovered())
            ImGui.SetTooltip(text);
    }
}
