/*
 * Lets the travel button reach the Firmament through other plugins' IPC. Each backend wraps one
 * IPC provider and reports whether it can be reached. CompositeTeleportBackend picks the first
 * reachable backend, preferring the Lifestream one, and offers the same interface, so callers
 * never need to know which backend ran. Each failure path returns false instead of throwing.
 */
using System;
using Dalamud.Plugin.Ipc;
using ECommons.EzIpcManager;
using ECommons.Reflection;

namespace FeteTimer.IPC;

/// <summary>
/// Teleport backend for the one-click travel action.
/// </summary>
public interface ITeleportBackend
{
    string Name { get; }
    bool Installed { get; }

    /// <summary>Teleport toward the Firmament. Best-effort; returns false if unavailable.</summary>
    bool TryTeleportToFirmament();
}

public class TeleporterTeleportBackend : ITeleportBackend
{
    /// <summary>
    /// available and lastCheckTick cache the probe result from Installed for five seconds.
    /// </summary>
    private bool available;
    private long lastCheckTick;

    private ICallGateSubscriber<bool>? isInitialized;
    private ICallGateSubscriber<uint, byte, bool>? teleport;

    /// <summary>
    /// A subscriber lookup that throws is logged and leaves its field null. Installed then reports
    /// not installed, and TryTeleportToFirmament turns the null into false.
    /// </summary>
    public TeleporterTeleportBackend()
    {
        try
        {
            this.isInitialized = Plugin.PluginInterface.GetIpcSubscriber<bool>("Teleport.ChatMessage");
            this.teleport = Plugin.PluginInterface.GetIpcSubscriber<uint, byte, bool>("Teleport");
        }
        catch (Exception e)
        {
            Plugin.Logger.Debug($"FeteTimer: failed to subscribe to Teleporter IPC: {e}");
        }
    }

    public string Name => "Teleporter";

    public bool Installed
    {
        get
        {
            // The last result stands for 5000 ms instead of probing IPC on every access. A check
            // at tick 10000 serves the cached value until tick 15000.
            if (this.lastCheckTick + 5000 > Environment.TickCount64)
                return this.available;

            this.lastCheckTick = Environment.TickCount64;
            if (this.isInitialized is null) { this.available = false; return this.available; }
            try
            {
                // Only whether this call throws matters; its return value is ignored.
                this.isInitialized.InvokeFunc();
                this.available = true;
            }
            catch
            {
                this.available = false;
            }
            return this.available;
        }
    }

    public bool TryTeleportToFirmament()
    {
        try
        {
            // The Foundation aetheryte, SubIndex 0.
            return this.teleport?.InvokeFunc(Game.FirmamentZone.FoundationAetheryteId, 0) ?? false;
        }
        catch (Exception e)
        {
            Plugin.Logger.Warning(e, "FeteTimer: Teleporter IPC teleport failed");
            return false;
        }
    }
}

public class LifestreamTeleportBackend : ITeleportBackend
{
    /// <summary>
    /// EzIPC.Init in the constructor binds these delegate fields to the provider functions of the
    /// same names; until then they hold null.
    /// </summary>
    [EzIPC("ExecuteCommand")]
    public readonly Action<string> ExecuteCommand = null!;

    [EzIPC("IsBusy")]
    public readonly Func<bool> IsBusy = null!;

    public LifestreamTeleportBackend()
    {
        EzIPC.Init(this, "Lifestream", SafeWrapper.IPCException);
    }

    public string Name => "Lifestream";

    public bool Installed => DalamudReflector.TryGetDalamudPlugin("Lifestream", out _, false, true);

    public bool TryTeleportToFirmament()
    {
        try
        {
            // A busy provider gets no command, and the click reports false. A true result below
            // only means the command was sent, not that travel succeeded.
            if (this.IsBusy()) return false;
            this.ExecuteCommand("Firmament");
            return true;
        }
        catch (Exception e)
        {
            Plugin.Logger.Warning(e, "FeteTimer: Lifestream teleport failed");
            return false;
        }
    }
}

public class CompositeTeleportBackend : ITeleportBackend
{
    private readonly ITeleportBackend lifestream;
    private readonly ITeleportBackend teleporter;

    public CompositeTeleportBackend(ITeleportBackend lifestream, ITeleportBackend teleporter)
    {
        this.lifestream = lifestream;
        this.teleporter = teleporter;
    }

    public bool Installed => this.lifestream.Installed || this.teleporter.Installed;

    public string Name
    {
        get
        {
            // Name checks backends in the same order as TryTeleportToFirmament, so the label shown
            // matches the backend a click would use.
            if (this.lifestream.Installed) return this.lifestream.Name;
            if (this.teleporter.Installed) return this.teleporter.Name;
            return "none";
        }
    }

    public bool TryTeleportToFirmament()
    {
        if (this.lifestream.Installed) return this.lifestream.TryTeleportToFirmament();
        if (this.teleporter.Installed) return this.teleporter.TryTeleportToFirmament();

        // Reached only when neither backend reports Installed, so the user is told in chat instead
        // of the click failing silently.
        Plugin.ChatGui.Print("[FeteTimer] Install Teleporter or Lifestream to use the teleport button.");
        return false;
    }
}
