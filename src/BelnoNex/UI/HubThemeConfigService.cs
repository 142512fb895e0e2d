using System;
using System.IO;
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelnoNex.UI;

/// <summary>
/// Keeps the shared <see cref="HubThemeConfig"/>: every plugin of the kit reads the same file, beside
/// the plugins' own config folders, and every change is saved at once.
/// </summary>
public sealed class HubThemeConfigService
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        // Filling the dictionaries that HubThemeConfig creates keeps their case-insensitive keys.
        PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate,
    };

    /// <summary>
    /// Loads the theme file from the parent of <paramref name="pluginConfigDirectory"/>; a missing file
    /// gives the shipped theme, and an unreadable one does too after a call to <paramref name="warn"/>.
    /// </summary>
    public HubThemeConfigService(string pluginConfigDirectory, Action<string, Exception> warn)
    {
        this.FilePath = Path.Combine(
            Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(pluginConfigDirectory))!, "HubTheme.json");
        try
        {
            this.Current = File.Exists(this.FilePath)
                ? JsonSerializer.Deserialize<HubThemeConfig>(File.ReadAllText(this.FilePath), JsonOptions) ?? new()
                : new();
        }
        catch (Exception ex)
        {
            warn($"Theme file {this.FilePath} is unreadable, so the shipped theme is used", ex);
            this.Current = new();
        }
    }

    /// <summary>The theme file's path, shown by the editor.</summary>
    public string FilePath { get; }

    /// <summary>The theme in force.</summary>
    public HubThemeConfig Current { get; }

    public void Save() => File.WriteAllText(this.FilePath, JsonSerializer.Serialize(this.Current, JsonOptions));

    /// <summary>Overrides a colour; it wins over a palette entry of the same key.</summary>
    public void SetColor(string key, Vector4 value) => this.Set(key, new HubStyleOverride { Color = HubStyle.ToHex(value) });

    public void SetFloat(string key, float value) => this.Set(key, new HubStyleOverride { Float = value });

    public void SetVector2(string key, Vector2 value) => this.Set(key, new HubStyleOverride { Vector2 = new[] { value.X, value.Y } });

    /// <summary>Returns the key to its shipped value: the editor's override and any palette entry go.</summary>
    public void Clear(string key)
    {
        this.Current.StyleOverrides.Remove(key);
        this.Current.Palette.Remove(key);
        this.Save();
    }

    /// <summary>Returns every key to its shipped value.</summary>
    public void ClearAll()
    {
        this.Current.StyleOverrides.Clear();
        this.Current.Palette.Clear();
        this.Save();
    }

    private void Set(string key, HubStyleOverride value)
    {
        this.Current.StyleOverrides[key] = value;
        this.Save();
    }
}
