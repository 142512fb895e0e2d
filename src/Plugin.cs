/*
 * Entry point of the FeteTimer Dalamud plugin. The constructor wires services in order: ECommons,
 * teleport backends, configuration, the shared theme, telemetry, the scheduler, windows, the slash
 * command, UI hooks, the per-frame scheduler tick, the logout reset and the DTR bar entry.
 * FeteScheduler state is the shared hub, since Tick advances it every frame while the DTR text,
 * its visibility check and the windows read it. Dispose unhooks the tick and logout handlers
 * before resetting the scheduler, then tears down the rest.
 */
using Dalamud.Game.Command;
using Dalamud.Game.Text.SeStringHandling;
using Dalamud.Game.Text.SeStringHandling.Payloads;
using Dalamud.Interface.Windowing;
using Dalamud.IoC;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;
using ECommons;
using FeteTimer.Game;
using FeteTimer.Scheduler;
using FeteTimer.Windows;
using System;

namespace FeteTimer;

public sealed class Plugin : IDalamudPlugin
{
    private const string CommandName = "/fetetimer";

    [PluginService] public static IDalamudPluginInterface PluginInterface { get; private set; } = null!;
    [PluginService] public static ICommandManager CommandManager { get; private set; } = null!;
    [PluginService] public static IDataManager DataManager { get; private set; } = null!;
    [PluginService] public static IPluginLog Logger { get; private set; } = null!;
    [PluginService] public static IClientState ClientState { get; private set; } = null!;
    [PluginService] public static IFramework Framework { get; private set; } = null!;
    [PluginService] public static IChatGui ChatGui { get; private set; } = null!;
    [PluginService] public static IGameGui GameGui { get; private set; } = null!;
    [PluginService] public static IAddonLifecycle AddonLifecycle { get; private set; } = null!;
    [PluginService] public static INotificationManager NotificationManager { get; private set; } = null!;

    /// <summary>
    /// Assigned in the constructor only after Initialize has run, so C.Save works for any code that
    /// reads it.
    /// </summary>
    public static Configuration C { get; private set; } = null!;

    // Null once the plugin is disposed.
    public static BelnoNex.DevTelemetry? Telemetry { get; private set; }

    public static IPC.ITeleportBackend? Teleport { get; private set; }

    // The cross-plugin visual theme, shared by every window below (see HubStyle).
    public static BelnoNex.UI.HubThemeConfigService ThemeConfig { get; private set; } = null!;
    public WindowSystem WindowSystem = new("FeteTimer");
    private readonly MainWindow mainWindow;
    private readonly ConfigWindow configWindow;

    // Kept alive for the plugin's lifetime and disposed on Dispose so the DTR entry is released.
    private ECommons.EzDTR.EzDtr? dtr;

    /// <summary>
    /// DTR row text: the fete in progress, the countdown to the next one, or idle.
    /// </summary>
    private static SeString BuildDtrText()
    {
        // In progress outranks countdown. A countdown needs both the phase and a known
        // NextFeteUtc, so a fete 90 seconds away passes a 00:01:30 TimeSpan to FormatCountdown.
        // Every other state shows the idle text.
        if (FeteScheduler.InProgress)
            return new SeString(new TextPayload(Loc.Strings.DtrNow));

        if (FeteScheduler.CurrentPhase == SchedulePhase.CountingDown && FeteScheduler.NextFeteUtc is { } next)
            return new SeString(new TextPayload(Loc.Strings.DtrCountdown(
                SchedulePredictor.FormatCountdown(next - DateTime.UtcNow))));

        return new SeString(new TextPayload(Loc.Strings.DtrIdle));
    }

    public Plugin()
    {
        // Runs first because later steps, including the EzDtr entry, use ECommons helpers.
        ECommonsMain.Init(PluginInterface, this, Module.DalamudReflector);

        // Teleport backends, tried in order by the composite.
        var lifestream = new IPC.LifestreamTeleportBackend();
        var teleporter = new IPC.TeleporterTeleportBackend();
        Teleport = new IPC.CompositeTeleportBackend(lifestream, teleporter);

        // GetPluginConfig yields null on a first run, so the defaults are used. The config is
        // initialised before being published as C.
        var conf = PluginInterface.GetPluginConfig() as Configuration ?? new();
        conf.Initialize(PluginInterface);
        C = conf;

        // The theme store must be up before the first window draw.
        ThemeConfig = new BelnoNex.UI.HubThemeConfigService(
            PluginInterface.GetPluginConfigDirectory(),
            (msg, ex) => Logger.Warning(ex, msg));
        // Registers the service with HubStyle, whose Push in DrawUI applies the theme to each
        // frame.
        BelnoNex.UI.HubStyle.Init(ThemeConfig);

        // Kit wiring: config-fed getters (the kit has no Configuration import) and
        // the kit's one reporting path straight into Dalamud's log.
        Telemetry = new BelnoNex.DevTelemetry(
            "FeteTimer",
            () => C.DevLog,
            () => C.DevLogUrl,
            err => Logger.Debug("DevLog post failed: " + err));

        // Initialised before Framework.Update is hooked, so Tick never runs on an uninitialised
        // scheduler.
        FeteScheduler.Init();

        mainWindow = new MainWindow(C);
        configWindow = new ConfigWindow(C);
        WindowSystem.AddWindow(mainWindow);
        WindowSystem.AddWindow(configWindow);

        CommandManager.AddHandler(CommandName, new CommandInfo(OnCommand)
        {
            HelpMessage = "Open the FeteTimer window."
        });

        PluginInterface.UiBuilder.Draw += DrawUI;
        PluginInterface.UiBuilder.OpenMainUi += ToggleMainUi;
        PluginInterface.UiBuilder.OpenConfigUi += ToggleConfigUi;

        Framework.Update += OnFrameworkUpdate;
        // Reset scheduler state on logout.
        ClientState.Logout += OnLogout;

        // The arguments are the text builder, a click action that toggles the main window, the
        // entry title, and a predicate that is true only when DtrEnabled is on and a fete is
        // running or counting down.
        dtr = new ECommons.EzDTR.EzDtr(
            BuildDtrText,
            ToggleMainUi,
            "FeteTimer",
            () => C.DtrEnabled
                && (FeteScheduler.InProgress
                    || FeteScheduler.CurrentPhase == SchedulePhase.CountingDown));
    }

    private void OnFrameworkUpdate(IFramework framework)
    {
        FeteScheduler.Tick();
    }

    private void OnLogout(int type, int code)
    {
        FeteScheduler.Reset();
    }

    public void Dispose()
    {
        // Unhooking the tick before the reset keeps a Tick from running against a scheduler being
        // torn down.
        Framework.Update -= OnFrameworkUpdate;
        ClientState.Logout -= OnLogout;
        FeteScheduler.Reset();

        dtr?.Dispose();
        dtr = null;

        Telemetry?.Dispose();
        Telemetry = null;
        Teleport = null;

        PluginInterface.UiBuilder.Draw -= DrawUI;
        PluginInterface.UiBuilder.OpenMainUi -= ToggleMainUi;
        PluginInterface.UiBuilder.OpenConfigUi -= ToggleConfigUi;
        // Windows are removed from the system before being disposed, so the system never draws a
        // disposed window.
        WindowSystem.RemoveAllWindows();
        mainWindow.Dispose();
        configWindow.Dispose();
        CommandManager.RemoveHandler(CommandName);
        // Comes last because the DTR entry and other ECommons-backed pieces are released above.
        ECommonsMain.Dispose();
    }

    private void OnCommand(string command, string args)
    {
        if (args.Trim().StartsWith("dump", StringComparison.OrdinalIgnoreCase))
        {
            // "dump Foo" yields "Foo". A bare "dump" leaves the slice empty, so the default below
            // is used.
            var name = args.Trim().Length > 4 ? args.Trim()[4..].Trim() : string.Empty;
            if (string.IsNullOrEmpty(name)) name = "_ToDoList";
            NodeDumper.Dump(name);
            return;
        }

        // Any other argument opens the main window rather than toggling it, so repeated commands
        // keep it open.
        mainWindow.IsOpen = true;
    }

    private void ToggleMainUi() => mainWindow.Toggle();
    private void ToggleConfigUi() => configWindow.Toggle();

    private void DrawUI()
    {
        // Theme for everything the window system draws this frame (see HubStyle).
        BelnoNex.UI.HubStyle.Push();
        // The finally block keeps Push and Pop paired even if a window throws, leaving the ImGui
        // style stack balanced for the next frame.
        try
        {
            WindowSystem.Draw();
        }
        finally
        {
            BelnoNex.UI.HubStyle.Pop();
        }
    }
}
