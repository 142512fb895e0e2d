using System;
using System.Collections.Generic;

namespace BelnoNex.UI;

/// <summary>
/// Optional, user-owned overrides layered on top of the built-in ElveTec theme.
/// Empty by default: nothing in here means "keep the shipped value".
/// </summary>
public sealed class HubThemeConfig
{
    /// <summary>Schema version, for whenever the file needs a one-off migration.</summary>
    public int Version { get; set; } = 1;

    /// <summary>
    /// Master switch. Off leaves every window in the user's own Dalamud style.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Colour overrides, keyed by <c>Key</c> on <see cref="HubStyle.ColorOption"/>.
    /// </summary>
    public Dictionary<string, string> Palette { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Sizing and geometry overrides (<see cref="HubStyle.FloatOption"/> and
    /// <see cref="HubStyle.Vector2Option"/>).
    /// </summary>
    public Dictionary<string, HubStyleOverride> StyleOverrides { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// One style override. Each shape is optional: <see cref="Float"/> for a
/// <see cref="HubStyle.FloatOption"/>, <see cref="Vector2"/> for a
/// <see cref="HubStyle.Vector2Option"/>, <see cref="Color"/> for a colour.
/// </summary>
public sealed class HubStyleOverride
{
    /// <summary>The value for a <see cref="HubStyle.FloatOption"/>, if this is one.</summary>
    public float? Float { get; set; }

    /// <summary>The value for a <see cref="HubStyle.Vector2Option"/>, as a two-element array, if this is one.</summary>
    public float[]? Vector2 { get; set; }

    /// <summary>
    /// A colour override in hex form.
    /// </summary>
    public string? Color { get; set; }
}
