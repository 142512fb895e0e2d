using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using Dalamud.Bindings.ImGui;

namespace BelnoNex.UI;

/// <summary>
/// The built-in ElveTec theme: its options, each with a shipped value, and the pushing of their
/// resolved values around everything a plugin of the kit draws.
/// </summary>
public static class HubStyle
{
    /// <summary>The dim text colour; <see cref="Faint"/> resolves it.</summary>
    private static readonly ColorOption FaintText = new(
        "TextFaint", "Faint text", "Hints, headings and secondary lines.", "Slate", new(0.56f, 0.60f, 0.68f, 1f), ImGuiCol.TextDisabled);

    private static HubThemeConfigService config = null!;

    /// <summary>How much the last <see cref="Push"/> pushed, so <see cref="Pop"/> pops exactly that.</summary>
    private static int pushedColors, pushedVars;

    /// <summary>The theme's colours, each set on the ImGui colour it names.</summary>
    public static IReadOnlyList<ColorOption> Colors { get; } = new[]
    {
        new ColorOption("WindowBg", "Window background", "Behind every window's content.", "Midnight", new(0.07f, 0.08f, 0.11f, 0.96f), ImGuiCol.WindowBg),
        new ColorOption("Text", "Text", "Ordinary text.", "Cloud", new(0.90f, 0.91f, 0.94f, 1f), ImGuiCol.Text),
        FaintText,
        new ColorOption("FrameBg", "Frame", "Inputs, checkboxes and sliders.", "Ink", new(0.14f, 0.16f, 0.21f, 1f), ImGuiCol.FrameBg),
        new ColorOption("Button", "Button", "Buttons at rest.", "Teal", new(0.18f, 0.36f, 0.47f, 1f), ImGuiCol.Button),
        new ColorOption("Header", "Header", "Collapsing headers.", "Dusk", new(0.20f, 0.27f, 0.38f, 1f), ImGuiCol.Header),
        new ColorOption("TitleBg", "Title bar", "The focused window's title bar.", "Deep sea", new(0.10f, 0.20f, 0.29f, 1f), ImGuiCol.TitleBgActive),
    };

    /// <summary>The theme's single sizes.</summary>
    public static IReadOnlyList<FloatOption> Floats { get; } = new[]
    {
        new FloatOption("WindowRounding", "Window rounding", "Corner radius of windows.", 0f, 12f, 6f, ImGuiStyleVar.WindowRounding),
        new FloatOption("FrameRounding", "Frame rounding", "Corner radius of inputs and buttons.", 0f, 12f, 4f, ImGuiStyleVar.FrameRounding),
    };

    /// <summary>The theme's two-part sizes.</summary>
    public static IReadOnlyList<Vector2Option> Vectors { get; } = new[]
    {
        new Vector2Option("WindowPadding", "Window padding", "Space between a window's edge and its content.", new(10f, 10f), ImGuiStyleVar.WindowPadding),
        new Vector2Option("ItemSpacing", "Item spacing", "Space between widgets.", new(8f, 6f), ImGuiStyleVar.ItemSpacing),
    };

    /// <summary>The dim text colour used for hints and secondary lines.</summary>
    public static Vector4 Faint => Resolve(FaintText);

    /// <summary>Binds the theme to its store; needed before anything is resolved or pushed.</summary>
    public static void Init(HubThemeConfigService service) => config = service;

    /// <summary>The editor's override, else a hand-written palette entry, else the shipped colour.</summary>
    public static Vector4 Resolve(ColorOption option)
    {
        var theme = config.Current;
        if (theme.StyleOverrides.TryGetValue(option.Key, out var o) && TryParseHex(o.Color, out var color))
            return color;
        if (theme.Palette.TryGetValue(option.Key, out var hex) && TryParseHex(hex, out color))
            return color;
        return option.Shipped;
    }

    /// <summary>The editor's override, else the shipped size.</summary>
    public static float Resolve(FloatOption option)
        => config.Current.StyleOverrides.TryGetValue(option.Key, out var o) && o.Float is { } value ? value : option.Shipped;

    /// <summary>The editor's override, else the shipped size.</summary>
    public static Vector2 Resolve(Vector2Option option)
        => config.Current.StyleOverrides.TryGetValue(option.Key, out var o) && o.Vector2 is [var x, var y] ? new(x, y) : option.Shipped;

    /// <summary>
    /// Pushes every option's resolved value while the theme is enabled, and nothing while it is off.
    /// </summary>
    public static void Push()
    {
        pushedColors = pushedVars = 0;
        if (!config.Current.Enabled) return;

        foreach (var opt in Colors) ImGui.PushStyleColor(opt.Col, Resolve(opt));
        foreach (var opt in Floats) ImGui.PushStyleVar(opt.Var, Resolve(opt));
        foreach (var opt in Vectors) ImGui.PushStyleVar(opt.Var, Resolve(opt));
        pushedColors = Colors.Count;
        pushedVars = Floats.Count + Vectors.Count;
    }

    /// <summary>
    /// Pops what the matching <see cref="Push"/> pushed, so switching the theme off mid-frame cannot
    /// unbalance ImGui's style stacks.
    /// </summary>
    public static void Pop()
    {
        ImGui.PopStyleVar(pushedVars);
        ImGui.PopStyleColor(pushedColors);
        pushedColors = pushedVars = 0;
    }

    /// <summary>A colour as the theme file holds it: "#RRGGBBAA".</summary>
    internal static string ToHex(Vector4 c)
        => string.Create(CultureInfo.InvariantCulture, $"#{Byte(c.X):X2}{Byte(c.Y):X2}{Byte(c.Z):X2}{Byte(c.W):X2}");

    /// <summary>Reads "#RRGGBBAA", or "#RRGGBB" as opaque, the way a hand-written palette may hold it.</summary>
    internal static bool TryParseHex(string? hex, out Vector4 color)
    {
        color = default;
        var digits = hex?.TrimStart('#');
        if (digits?.Length == 6) digits += "FF";
        if (digits?.Length != 8 || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
            return false;
        color = new Vector4(v >> 24, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF) / 255f;
        return true;
    }

    private static int Byte(float f) => (int)MathF.Round(Math.Clamp(f, 0f, 1f) * 255f);

    /// <summary>A themed colour: its shipped value, named <see cref="ColorName"/>, and the ImGui colour it sets.</summary>
    public sealed record ColorOption(string Key, string Label, string Description, string ColorName, Vector4 Shipped, ImGuiCol Col);

    /// <summary>A themed size between <see cref="Min"/> and <see cref="Max"/>, and the ImGui style variable it sets.</summary>
    public sealed record FloatOption(string Key, string Label, string Description, float Min, float Max, float Shipped, ImGuiStyleVar Var);

    /// <summary>A themed two-part size and the ImGui style variable it sets.</summary>
    public sealed record Vector2Option(string Key, string Label, string Description, Vector2 Shipped, ImGuiStyleVar Var);
}
