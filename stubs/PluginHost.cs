// Stand-in for the Dalamud plugin host and the running game. It loads a plugin the way Dalamud does,
// implements the services the plugin asks for, and plays the game's part from typed lines: chat
// commands, clicks, game state. The example (example/) and the tests drive the plugin through it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Dalamud.Bindings.ImGui;
using Dalamud.Configuration;
using Dalamud.Game.ClientState.Objects.SubKinds;
using Dalamud.Game.Command;
using Dalamud.Interface;
using Dalamud.Interface.ImGuiNotification;
using Dalamud.IoC;
using Dalamud.Plugin;
using Dalamud.Plugin.Ipc;
using Dalamud.Plugin.Services;
using ECommons.EzDTR;
using FFXIVClientStructs.FFXIV.Client.Game.Fate;
using FFXIVClientStructs.FFXIV.Component.GUI;
using Lumina.Excel;
using Lumina.Excel.Sheets;
using Newtonsoft.Json;

namespace Dalamud;

/// <summary>
/// Loads one plugin and runs it: <see cref="Run"/> takes one typed line, then runs one framework update.
/// Everything the host and the plugin print goes to the writer it was given, one line each.
/// </summary>
public sealed unsafe class PluginHost : IDalamudPluginInterface, IUiBuilder, ICommandManager, IPluginLog, IClientState,
    IFramework, IChatGui, IGameGui, INotificationManager, IDataManager, IAddonLifecycle
{
    /// <summary>Settings are saved with their type names, so a restart gives back the plugin's own type.</summary>
    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        TypeNameHandling = TypeNameHandling.Objects,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        Formatting = Formatting.Indented,
    };

    /// <summary>The call gates that each other plugin provides, with the answer each gives.</summary>
    private static readonly Dictionary<string, Dictionary<string, Func<object?[], object?>>> OtherPluginGates = new()
    {
        ["Lifestream"] = new() { ["Lifestream.ExecuteCommand"] = _ => null, ["Lifestream.IsBusy"] = _ => false },
        ["Teleporter"] = new() { ["Teleport.ChatMessage"] = _ => true, ["Teleport"] = _ => true },
    };

    private readonly string configRoot;
    private readonly TextWriter output;
    private readonly Dictionary<string, CommandInfo> commands = new();
    private readonly Dictionary<string, Func<object?[], object?>> gates = new();

    /// <summary>Each loaded addon and the native blocks it is laid out in, the addon first.</summary>
    private readonly Dictionary<string, List<nint>> addons = new();
    private IDalamudPlugin? plugin;
    private string internalName = string.Empty;

    public PluginHost(string configRoot, TextWriter output)
    {
        this.configRoot = configRoot;
        this.output = TextWriter.Synchronized(output);
        this.FateManager = (FateManager*)NativeMemory.AllocZeroed((nuint)sizeof(FateManager));
        ImGui.Reset(this.output);
        Current = this;
    }

    public event Action? Draw;

    public event Action? OpenMainUi;

    public event Action? OpenConfigUi;

    public event IClientState.LogoutDelegate? Logout;

    public event IFramework.OnUpdateDelegate? Update;

    /// <summary>The host whose game is running, for the game's own static entry points.</summary>
    internal static PluginHost? Current { get; private set; }

    public IUiBuilder UiBuilder => this;

    public string UiLanguage { get; private set; } = "en";

    public ushort TerritoryType { get; private set; }

    internal FateManager* FateManager { get; }

    internal bool Loading { get; private set; }

    internal PlayerCharacter? Player { get; private set; }

    internal HashSet<string> OtherPlugins { get; } = new();

    internal List<EzDtr> Dtr { get; } = new();

    private string ConfigFile => Path.Combine(this.configRoot, "pluginConfigs", this.internalName + ".json");

    /// <summary>Sets every [PluginService] static property of the plugin, then constructs it.</summary>
    public void Load<T>() where T : IDalamudPlugin, new()
    {
        this.internalName = typeof(T).Assembly.GetName().Name!;
        foreach (var property in typeof(T).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (property.IsDefined(typeof(PluginServiceAttribute)))
                property.SetValue(null, this);
        }

        this.plugin = new T();
    }

    /// <summary>Handles one typed line, then runs one framework update; false once `quit` has unloaded the plugin.</summary>
    public bool Run(string line)
    {
        var words = line.TrimStart().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var raw = words.Length > 1 ? words[1] : string.Empty;
        var rest = raw.Trim();
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case var command when command.StartsWith('/') && this.commands.TryGetValue(command, out var info):
                info.Handler(command, rest);
                break;
            case "draw":
                this.DrawFrame();
                break;
            case "dtr":
                this.Dtr.FirstOrDefault(e => e.Shown)?.Click();
                break;
            case "click":
                ImGui.Input(rest, null);
                break;
            case "set":
                // The value is the last word, so `set LABEL ` (a trailing space) types an empty value.
                ImGui.Input(raw[..raw.LastIndexOf(' ')], raw[(raw.LastIndexOf(' ') + 1)..]);
                break;
            case "ui":
                (rest == "config" ? this.OpenConfigUi : this.OpenMainUi)?.Invoke();
                break;
            case "login":
                var login = rest.Split(' ', 2);
                this.Player = new PlayerCharacter(new RowRef<World>(uint.Parse(login[0]), new World(login[1])));
                break;
            case "logout":
                this.Player = null;
                this.Logout?.Invoke(0, 0);
                break;
            case "zone":
                this.TerritoryType = ushort.Parse(rest);
                break;
            case "loading":
                this.Loading = rest == "on";
                break;
            case "lang":
                this.UiLanguage = rest;
                break;
            case "addon":
                this.SetAddon(rest);
                break;
            case "fate":
                this.SetFate(rest);
                break;
            case "plugin" when OtherPluginGates.TryGetValue(rest, out var provided):
                this.OtherPlugins.Add(rest);
                foreach (var (gate, answer) in provided) this.gates[gate] = answer;
                break;
            case "wait":
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                break;
            case "quit":
                this.Unload();
                return false;
            default:
                this.Write($"[host] not understood: {line}");
                break;
        }

        this.Update?.Invoke(this);
        return true;
    }

    public IPluginConfiguration? GetPluginConfig()
        => File.Exists(this.ConfigFile)
            ? JsonConvert.DeserializeObject<IPluginConfiguration>(File.ReadAllText(this.ConfigFile), JsonSettings)
            : null;

    public void SavePluginConfig(IPluginConfiguration? config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(this.ConfigFile)!);
        File.WriteAllText(this.ConfigFile, JsonConvert.SerializeObject(config, JsonSettings));
    }

    public string GetPluginConfigDirectory()
        => Directory.CreateDirectory(Path.Combine(this.configRoot, "pluginConfigs", this.internalName)).FullName;

    public ICallGateSubscriber<TRet> GetIpcSubscriber<TRet>(string name) => new CallGateSubscriber<object, object, TRet>(this, name);

    public ICallGateSubscriber<T1, T2, TRet> GetIpcSubscriber<T1, T2, TRet>(string name) => new CallGateSubscriber<T1, T2, TRet>(this, name);

    public bool AddHandler(string command, CommandInfo info) => this.commands.TryAdd(command, info);

    public bool RemoveHandler(string command) => this.commands.Remove(command);

    public void Debug(string message) => this.Write($"[log debug] {message}");

    public void Info(string message) => this.Write($"[log info] {message}");

    public void Information(string message) => this.Info(message);

    public void Warning(Exception exception, string message) => this.Write($"[log warning] {message}: {exception.Message}");

    public void Print(string message) => this.Write($"[chat] {message}");

    public void AddNotification(Notification notification) => this.Write($"[toast] {notification.Title}: {notification.Content}");

    public T* GetAddonByName<T>(string name, int index = 1) where T : unmanaged
        => this.addons.TryGetValue(name, out var blocks) ? (T*)blocks[0] : null;

    internal void Write(string line) => this.output.WriteLine(line.TrimEnd());

    /// <summary>Calls the provider of the named call gate and prints the call; with no provider it throws.</summary>
    internal object? CallGate(string name, params object?[] args)
    {
        if (!this.gates.TryGetValue(name, out var provider))
            throw new InvalidOperationException($"IPC {name} has no provider");
        this.Write($"[ipc] {name}({string.Join(", ", args.Select(a => a is string s ? $"\"{s}\"" : a))})");
        return provider(args);
    }

    /// <summary>One UiBuilder.Draw frame, printed, then the server info bar entries that are shown.</summary>
    private void DrawFrame()
    {
        this.Draw?.Invoke();
        ImGui.EndFrame();
        foreach (var entry in this.Dtr.Where(e => e.Shown))
            this.Write($"[dtr] {entry.Text}");
    }

    /// <summary>
    /// `addon NAME [hidden] TEXT|TEXT|...` lays the addon out with its first text under the root node
    /// and the rest as siblings under a child node; `addon NAME` alone unloads it.
    /// </summary>
    private void SetAddon(string args)
    {
        var parts = args.Split(' ', 2);
        if (this.addons.Remove(parts[0], out var old))
            old.ForEach(block => NativeMemory.Free((void*)block));
        if (parts.Length == 1) return;

        var blocks = new List<nint>();
        this.addons[parts[0]] = blocks;
        var hidden = parts[1].StartsWith("hidden ", StringComparison.Ordinal);
        var texts = (hidden ? parts[1]["hidden ".Length..] : parts[1]).Split('|');
        uint nextId = 1;

        void* Alloc(int size)
        {
            var block = NativeMemory.AllocZeroed((nuint)size);
            blocks.Add((nint)block);
            return block;
        }

        AtkResNode* Node(NodeType type, int size)
        {
            var node = (AtkResNode*)Alloc(size);
            node->NodeId = nextId++;
            node->Type = type;
            return node;
        }

        AtkResNode* Text(string text)
        {
            var node = (AtkTextNode*)Node(NodeType.Text, sizeof(AtkTextNode));
            var bytes = Encoding.UTF8.GetBytes(text + "\0");
            node->NodeText.StringPtr.Value = (byte*)Alloc(bytes.Length);
            bytes.CopyTo(new Span<byte>(node->NodeText.StringPtr.Value, bytes.Length));
            return (AtkResNode*)node;
        }

        var addon = (AtkUnitBase*)Alloc(sizeof(AtkUnitBase));
        addon->IsVisible = !hidden;
        addon->RootNode = Node(NodeType.Res, sizeof(AtkResNode));
        addon->RootNode->ChildNode = Text(texts[0]);
        var child = addon->RootNode->ChildNode->NextSiblingNode = Node(NodeType.Res, sizeof(AtkResNode));
        var link = &child->ChildNode;
        foreach (var text in texts.Skip(1))
        {
            *link = Text(text);
            link = &(*link)->NextSiblingNode;
        }
    }

    /// <summary>`fate STATE` puts the player in a fate in that state that started now; `fate none` ends it.</summary>
    private void SetFate(string state)
    {
        NativeMemory.Free(this.FateManager->CurrentFate);
        this.FateManager->CurrentFate = null;
        if (state == "none") return;

        var fate = (FateContext*)NativeMemory.AllocZeroed((nuint)sizeof(FateContext));
        fate->State = Enum.Parse<FateState>(state, true);
        fate->StartTimeEpoch = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        fate->Duration = 900;
        this.FateManager->CurrentFate = fate;
    }

    /// <summary>Disposes the plugin, then says whether it left anything registered with the host.</summary>
    private void Unload()
    {
        this.plugin?.Dispose();
        this.plugin = null;
        var left = this.commands.Keys
            .Concat(new (string Name, Delegate? Handler)[]
            {
                ("Draw", this.Draw), ("OpenMainUi", this.OpenMainUi), ("OpenConfigUi", this.OpenConfigUi),
                ("Logout", this.Logout), ("Update", this.Update),
            }.Where(e => e.Handler is not null).Select(e => e.Name))
            .Concat(this.Dtr.Select(_ => "server info bar entry"))
            .ToList();
        this.Write(left.Count == 0 ? "[host] unloaded cleanly" : $"[host] left registered: {string.Join(", ", left)}");

        foreach (var name in this.addons.Keys.ToList()) this.SetAddon(name);
        this.SetFate("none");
        NativeMemory.Free(this.FateManager);
        Current = null;
    }
}
