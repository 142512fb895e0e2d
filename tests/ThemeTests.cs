/*
 * Tests cover the shared hub theme at two levels: through a Session that edits colors and geometry
 * in the settings window, and directly on HubThemeConfigService with HubStyle. Each service is
 * built on a plugin folder inside a temp directory and takes a callback that receives the
 * exception when the theme file can't be read.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using BelnoNex.UI;
using Xunit;

namespace FeteTimer.Tests;

/// <summary>The shared theme: its editor through the host, then its store and resolve order.</summary>
public class ThemeTests
{
    [Fact]
    public void EditorChangesStyleTheFrameSurviveARestartAndReset()
    {
        using var s = new Session();
        s.Run("ui config", "click hubthemecolors", "click hubthemegeom", "set Window background #FF0000FF", "set Frame rounding 8", "draw");
        // Restart reloads the plugin on the same folder, so the checks below only pass if the two
        // overrides were saved to the file.
        s.Restart();
        var frame = s.Run("ui config", "click hubthemecolors", "click hubthemegeom", "draw");
        Assert.Contains("style: WindowBg=#FF0000FF ", frame);
        Assert.Contains(" FrameRounding=8 ", frame);
        Assert.Contains("Window background###WindowBg: #FF0000FF  [Reset###resetWindowBg]", frame);
        // The count of 2 matches the background and rounding edits, and the file sits under
        // pluginConfigs in the session folder.
        Assert.Contains("[Reset all]  2 override(s) · " + Path.Combine(s.Folder, "pluginConfigs", "HubTheme.json"), frame);

        // After its reset, the window background goes back to the shipped #12141CF5.
        Assert.Contains("style: WindowBg=#12141CF5 ", s.Run("click resetWindowBg", "draw", "draw"));
        Assert.Contains("[Reset all]  0 override(s)", s.Run("click Reset all", "draw"));
        Assert.Contains("style: (none)", s.Run("click Use the ElveTec theme", "draw", "draw"));
    }

    [Fact]
    public void ResolvePrefersEditorOverrideThenPaletteThenShipped()
    {
        var folder = Directory.CreateTempSubdirectory("hubtheme");
        var service = new HubThemeConfigService(Path.Combine(folder.FullName, "Plugin"), (_, _) => { });
        HubStyle.Init(service);
        var background = HubStyle.Colors.First(c => c.Key == "WindowBg");

        // With no override set, the palette entry wins over the shipped color.
        service.Current.Palette["windowbg"] = "#00FF00";
        Assert.Equal(new Vector4(0, 1, 0, 1), HubStyle.Resolve(background));
        service.SetColor("WindowBg", new Vector4(1, 0, 0, 1));
        Assert.Equal(new Vector4(1, 0, 0, 1), HubStyle.Resolve(background));
        // Clear is called with different casing than SetColor, and Resolve then returns the
        // shipped color rather than the green palette entry.
        service.Clear("WINDOWBG");
        Assert.Equal(background.Shipped, HubStyle.Resolve(background));
        folder.Delete(true);
    }

    [Fact]
    public void ThemeFileIsSharedByThePluginsAndABrokenOneGivesTheShippedTheme()
    {
        var folder = Directory.CreateTempSubdirectory("hubtheme");
        // PluginA and PluginB share one parent folder, so the second service reads the rounding of
        // 9 that the first one saved.
        new HubThemeConfigService(Path.Combine(folder.FullName, "PluginA"), (_, _) => { }).SetFloat("FrameRounding", 9f);
        var other = new HubThemeConfigService(Path.Combine(folder.FullName, "PluginB"), (_, _) => { });
        Assert.Equal(9f, other.Current.StyleOverrides["framerounding"].Float);

        File.WriteAllText(other.FilePath, "{ not json");
        Exception? warned = null;
        // The unparsable file is reported through the callback, and the service starts with no
        // overrides.
        var broken = new HubThemeConfigService(Path.Combine(folder.FullName, "PluginA"), (_, ex) => warned = ex);
        Assert.NotNull(warned);
        Assert.Empty(broken.Current.StyleOverrides);
        folder.Delete(true);
    }
}
