// Stand-in for Dalamud, the plugin host of FINAL FANTASY XIV: the interfaces, attributes and helpers
// that FeteTimer calls, with only the members it calls, written from those calls. PluginHost
// (PluginHost.cs) implements the services; the window system lives in ImGui.cs.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Dalamud.Configuration;
using Dalamud.Game.Command;
using Dalamud.Game.Text.SeStringHandling;
using Dalamud.Game.Text.SeStringHandling.Payloads;
using Dalamud.Interface;
using Dalamud.Interface.ImGuiNotification;
using Dalamud.Plugin.Ipc;
using Lumina.Excel;
using Lumina.Excel.Sheets;

namespace Dalamud.IoC
{
    /// <summary>Marks a static property that the host fills with its service before the plugin is constructed.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PluginServiceAttribute : Attribute
    {
    }
}

namespace Dalamud.Configuration
{
    /// <summary>A plugin's saved settings, as the host stores them.</summary>
    public interface IPluginConfiguration
    {
        int Version { get; set; }
    }
}

namespace Dalamud.Plugin
{
    /// <summary>A plugin that the host loads; Dispose unloads it.</summary>
    public interface IDalamudPlugin : IDisposable
    {
    }

    /// <summary>What the host offers the plugin that it loaded.</summary>
    public interface IDalamudPluginInterface
    {
        IUiBuilder UiBuilder { get; }

        /// <summary>The client's language code, such as "en" or "es".</summary>
        string UiLanguage { get; }

        IPluginConfiguration? GetPluginConfig();

        void SavePluginConfig(IPluginConfiguration? config);

        /// <summary>The plugin's own config folder, created when asked for.</summary>
        string GetPluginConfigDirectory();

        ICallGateSubscriber<TRet> GetIpcSubscriber<TRet>(string name);

        ICallGateSubscriber<T1, T2, TRet> GetIpcSubscriber<T1, T2, TRet>(string name);
    }
}

namespace Dalamud.Plugin.Ipc
{
    /// <summary>Calls the provider of a call gate that takes nothing.</summary>
    public interface ICallGateSubscriber<TRet>
    {
        TRet InvokeFunc();
    }

    /// <summary>Calls the provider of a call gate that takes two arguments.</summary>
    public interface ICallGateSubscriber<T1, T2, TRet>
    {
        TRet InvokeFunc(T1 arg1, T2 arg2);
    }

    /// <summary>Calls whatever provider the host has for the named gate; with none it throws.</summary>
    internal sealed class CallGateSubscriber<T1, T2, TRet>(PluginHost host, string name)
        : ICallGateSubscriber<TRet>, ICallGateSubscriber<T1, T2, TRet>
    {
        public TRet InvokeFunc() => (TRet)host.CallGate(name)!;

        public TRet InvokeFunc(T1 arg1, T2 arg2) => (TRet)host.CallGate(name, arg1, arg2)!;
    }
}

namespace Dalamud.Plugin.Services
{
    public interface ICommandManager
    {
        bool AddHandler(string command, CommandInfo info);

        bool RemoveHandler(string command);
    }

    public interface IPluginLog
    {
        void Debug(string message);

        void Info(string message);

        void Information(string message);

        void Warning(Exception exception, string message);
    }

    public interface IClientState
    {
        delegate void LogoutDelegate(int type, int code);

        event LogoutDelegate Logout;

        ushort TerritoryType { get; }
    }

    public interface IFramework
    {
        delegate void OnUpdateDelegate(IFramework framework);

        /// <summary>Raised once per game frame.</summary>
        event OnUpdateDelegate Update;
    }

    public interface IChatGui
    {
        void Print(string message);
    }

    public interface IGameGui
    {
        /// <summary>The loaded addon of that name, or null.</summary>
        unsafe T* GetAddonByName<T>(string name, int index = 1) where T : unmanaged;
    }

    public interface INotificationManager
    {
        void AddNotification(Notification notification);
    }

    /// <summary>Held by the plugin only.</summary>
    public interface IDataManager
    {
    }

    /// <summary>Held by the plugin only.</summary>
    public interface IAddonLifecycle
    {
    }
}

namespace Dalamud.Game.Addon.Lifecycle.AddonArgTypes
{
    /// <summary>Arguments of an addon event; only its namespace is imported.</summary>
    public abstract class AddonArgs
    {
    }
}

namespace Dalamud.Game.ClientState.Objects.SubKinds
{
    /// <summary>The logged-in player.</summary>
    public sealed class PlayerCharacter(RowRef<World> currentWorld)
    {
        public RowRef<World> CurrentWorld { get; } = currentWorld;
    }
}

namespace Dalamud.Game.Command
{
    /// <summary>A chat command's handler and help text.</summary>
    public sealed class CommandInfo(CommandInfo.HandlerDelegate handler)
    {
        public delegate void HandlerDelegate(string command, string arguments);

        public HandlerDelegate Handler { get; } = handler;

        public string HelpMessage { get; set; } = string.Empty;
    }
}

namespace Dalamud.Game.Text.SeStringHandling
{
    /// <summary>Game text, here only plain text payloads.</summary>
    public sealed class SeString(params TextPayload[] payloads)
    {
        public string TextValue => string.Concat(payloads.Select(p => p.Text));
    }
}

namespace Dalamud.Game.Text.SeStringHandling.Payloads
{
    public sealed class TextPayload(string text)
    {
        public string Text { get; } = text;
    }
}

namespace Dalamud.Memory
{
    public static class MemoryHelper
    {
        /// <summary>Reads the UTF-8 text at <paramref name="address"/> up to its terminating zero.</summary>
        public static SeString ReadSeStringNullTerminated(nint address)
            => new(new TextPayload(Marshal.PtrToStringUTF8(address) ?? string.Empty));
    }
}

namespace Dalamud.Interface
{
    /// <summary>The host's drawing events and installer buttons.</summary>
    public interface IUiBuilder
    {
        event Action Draw;

        event Action OpenMainUi;

        event Action OpenConfigUi;
    }
}

namespace Dalamud.Interface.ImGuiNotification
{
    public enum NotificationType
    {
        Info,
    }

    /// <summary>A toast that the host shows.</summary>
    public sealed class Notification
    {
        public string Title { get; set; } = string.Empty;

        public string Content { get; set; } = string.Empty;

        public NotificationType Type { get; set; }

        public TimeSpan InitialDuration { get; set; }
    }
}
