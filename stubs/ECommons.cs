// Stand-in for ECommons, the helper library that Dalamud plugins share: only the members FeteTimer
// calls, each doing its work against the stand-in host (PluginHost), which it reaches through the
// plugin interface that ECommonsMain.Init was given.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Dalamud;
using Dalamud.Game.ClientState.Objects.SubKinds;
using Dalamud.Game.Text.SeStringHandling;
using Dalamud.Plugin;
using ECommons.DalamudServices;

namespace ECommons
{
    public enum Module
    {
        DalamudReflector,
    }

    public static class ECommonsMain
    {
        /// <summary>Binds ECommons to the plugin's host; everything below needs it first.</summary>
        public static void Init(IDalamudPluginInterface pluginInterface, IDalamudPlugin instance, params Module[] modules)
            => Svc.PluginInterface = pluginInterface;

        public static void Dispose() => Svc.PluginInterface = null!;
    }

    public static class GenericHelpers
    {
        /// <summary>False while a loading screen is up.</summary>
        public static bool IsScreenReady() => !Svc.Host.Loading;
    }
}

namespace ECommons.DalamudServices
{
    public static class Svc
    {
        public static IDalamudPluginInterface PluginInterface { get; internal set; } = null!;

        internal static PluginHost Host => (PluginHost)PluginInterface;
    }
}

namespace ECommons.GameHelpers
{
    public static class Player
    {
        /// <summary>The logged-in player, or null.</summary>
        public static PlayerCharacter? Object => Svc.Host.Player;
    }
}

namespace ECommons.Reflection
{
    public static class DalamudReflector
    {
        /// <summary>True when the host has the plugin of that internal name loaded.</summary>
        public static bool TryGetDalamudPlugin(string internalName, out IDalamudPlugin? instance, bool suppressErrors = false, bool ignoreCache = false)
        {
            instance = null;
            return Svc.Host.OtherPlugins.Contains(internalName);
        }
    }
}

namespace ECommons.EzIpcManager
{
    /// <summary>How IPC failures reach the caller; a missing provider throws either way here.</summary>
    public enum SafeWrapper
    {
        None,
        IPCException,
    }

    /// <summary>Marks a delegate field that EzIPC.Init binds to the call gate of that name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EzIPCAttribute(string ipcName) : Attribute
    {
        public string IpcName { get; } = ipcName;
    }

    public static class EzIPC
    {
        /// <summary>Binds each [EzIPC] delegate field of <paramref name="target"/> to the call gate "prefix.name".</summary>
        public static void Init(object target, string prefix, SafeWrapper wrapper = SafeWrapper.None)
        {
            var callGate = typeof(PluginHost).GetMethod(nameof(PluginHost.CallGate), BindingFlags.Instance | BindingFlags.NonPublic)!;
            foreach (var field in target.GetType().GetFields())
            {
                if (field.GetCustomAttribute<EzIPCAttribute>() is not { } ipc) continue;
                var invoke = field.FieldType.GetMethod("Invoke")!;
                var args = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                Expression call = Expression.Call(
                    Expression.Property(null, typeof(Svc), nameof(Svc.Host)),
                    callGate,
                    Expression.Constant($"{prefix}.{ipc.IpcName}"),
                    Expression.NewArrayInit(typeof(object), args.Select(a => Expression.Convert(a, typeof(object)))));
                if (invoke.ReturnType != typeof(void)) call = Expression.Convert(call, invoke.ReturnType);
                field.SetValue(target, Expression.Lambda(field.FieldType, call, args).Compile());
            }
        }
    }
}

namespace ECommons.EzDTR
{
    /// <summary>
    /// An entry on the host's server info bar: it shows its text only while its predicate is true,
    /// and a click on it calls its action.
    /// </summary>
    public sealed class EzDtr : IDisposable
    {
        private readonly Func<SeString> text;
        private readonly Action onClick;
        private readonly Func<bool> shown;

        public EzDtr(Func<SeString> text, Action onClick, string title, Func<bool> shown)
        {
            this.text = text;
            this.onClick = onClick;
            this.shown = shown;
            Svc.Host.Dtr.Add(this);
        }

        internal bool Shown => this.shown();

        internal string Text => this.text().TextValue;

        internal void Click() => this.onClick();

        public void Dispose() => Svc.Host.Dtr.Remove(this);
    }
}
