/*
 * Sends one alert through chat, toast and sound, in that order. Each channel returns early when
 * its config flag is off and wraps its call in its own try/catch, logging a warning on failure so
 * that later channels still run.
 */
using System;
using Dalamud.Interface.ImGuiNotification;
using FFXIVClientStructs.FFXIV.Client.UI;

namespace FeteTimer.Alerts;

/// <summary>
/// Fan-out to each ENABLED, individually failure-isolated channel (chat/toast/sound),
/// so a failure in one channel can never down another.
/// </summary>
internal static class AlertChannels
{
    internal static void FireAllEnabled(string title, string msg)
    {
        FireChat(msg);
        // Only the toast uses title; chat uses just msg, and sound uses neither.
        FireToast(title, msg);
        FireSound();
    }

    internal static void FireChat(string msg)
    {
        if (!Plugin.C.ChatEnabled) return;
        // The fixed prefix marks the plugin's lines in chat.
        try { Plugin.ChatGui.Print("[FeteTimer] " + msg); }
        catch (Exception ex) { Plugin.Logger.Warning(ex, "FeteTimer: chat alert channel failed"); }
    }

    internal static void FireToast(string title, string msg)
    {
        if (!Plugin.C.ToastEnabled) return;
        try
        {
            Plugin.NotificationManager.AddNotification(new Notification
            {
                Title = title,
                Content = msg,
                Type = NotificationType.Info,
                InitialDuration = TimeSpan.FromSeconds(5)
            });
        }
        catch (Exception ex) { Plugin.Logger.Warning(ex, "FeteTimer: toast alert channel failed"); }
    }

    internal static void FireSound()
    {
        if (!Plugin.C.SoundEnabled) return;
        // The configured effect id is passed on as is, with no range check here.
        try { UIGlobals.PlayChatSoundEffect(Plugin.C.SoundEffectId); }
        catch (Exception ex) { Plugin.Logger.Warning(ex, "FeteTimer: sound alert channel failed"); }
    }
}
