/*
 * Holds FeteTimer's persisted settings, which are alert channels, lead times, sound, per-world
 * calibrations, the DTR switch and DevLog reporting. Initialize must run after loading and before
 * Save.
 */
using Dalamud.Configuration;
using Dalamud.Plugin;
using System;
using System.Collections.Generic;
using FeteTimer.Game;

namespace FeteTimer;

[Serializable]
public class Configuration : IPluginConfiguration
{
    /// <summary>
    /// Kept out of the saved file. Until Initialize sets it, Save throws a NullReferenceException.
    /// </summary>
    [NonSerialized]
    private IDalamudPluginInterface? pluginInterface;

    public int Version { get; set; } = 1;
    
    public bool ChatEnabled { get; set; } = true;
    public bool ToastEnabled { get; set; } = true;
    public bool SoundEnabled { get; set; } = true;
    
    public List<int> LeadTimesSeconds { get; set; } = new() { 300, 60, 0 };
    
    public uint SoundEffectId { get; set; } = 1;
    
    public Dictionary<uint, WorldCalibration> Calibrations { get; set; } = new();
    
    // Default on: the DTR entry is the only always-visible surface.
    public bool DtrEnabled { get; set; } = true;

    // DevLog: opt-in diagnostics reporting; DevLogUrl is where reports are sent.
    public bool DevLog { get; set; }
    public string DevLogUrl { get; set; } = "";

    public void Initialize(IDalamudPluginInterface pi)
    {
        pluginInterface = pi;
        // A saved file can leave these collections null after loading, so they are restored to
        // their defaults.
        Calibrations ??= new Dictionary<uint, WorldCalibration>();
        LeadTimesSeconds ??= new List<int> { 300, 60, 0 };
        // Properties already default to version 1, so this branch runs only for a loaded file
        // whose Version is below 1.
        if (Version < 1)
        {
            ChatEnabled = true;
            ToastEnabled = true;
            SoundEnabled = true;
            SoundEffectId = 1;
            // Refills the lead times only when the list is empty, so any existing entries are
            // kept.
            if (LeadTimesSeconds.Count == 0)
                LeadTimesSeconds.AddRange(new[] { 300, 60, 0 });
            Version = 1;
        }
    }

    public void Save()
    {
        pluginInterface!.SavePluginConfig(this);
    }
}
