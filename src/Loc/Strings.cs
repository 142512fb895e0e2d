/*
 * Supplies each user-facing text in English or Spanish. Every property or formatter calls T, which
 * reads the Dalamud UI language at that moment. Because nothing is cached, a language switch shows
 * up on the next frame. A few entries, such as AlertTitle, DtrCountdown and DtrIdle, return the
 * same text in both languages.
 */
using System;
using Dalamud.Game.Text;

namespace FeteTimer.Loc;

public static class Strings
{
    // 日本語クライアントでは en。es-* のときだけスペイン語。
    public static bool IsSpanish
    {
        // Any language code starting with es, such as es-MX, counts as Spanish. An empty or null
        // value, or an exception while reading the language, falls back to English.
        get
        {
            try
            {
                var lang = Plugin.PluginInterface.UiLanguage;
                return !string.IsNullOrEmpty(lang)
                    && lang.StartsWith("es", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The caller builds both translations, so interpolated arguments are formatted even for the
    /// language that is not shown.
    /// </summary>
    private static string T(string en, string es) => IsSpanish ? es : en;

    // ===== Formatters (parameterized lines) =====

    // Main window
    public static string WorldLine(string name) => T($"World: {name}", $"Mundo: {name}");

    // MainWindow phase labels
    public static string NextFeteLabel => T("Next fête", "Próxima fête");
    /// <summary>
    /// MainWindow shows this in place of the countdown while a fête is detected.
    /// </summary>
    public static string InProgress => T("A fête is in progress now!", "¡Hay una fête en curso ahora mismo!");
    /// <summary>
    /// MainWindow shows this for the Expired phase, and CalibrateHint for any other phase without a
    /// countdown.
    /// </summary>
    public static string ExpiredHint => T("Visit the Firmament to re-confirm the next fête.", "Vuelve al Firmament para reconfirmar la próxima fête.");
    public static string CalibrateHint => T("Visit the Firmament to calibrate.", "Pásate por el Firmament para calibrar.");
    /// <summary>
    /// Explains why a stored next-fête time can go stale, so the user knows that re-entering the
    /// zone refreshes it.
    /// </summary>
    public static string RestGapInfo => T("Fêtes run every ~2h during an active period (12 per period); after that there's a ~1–2 day rest. Re-enter the Firmament to re-confirm the next fête.",
                                          "Las fêtes salen cada ~2 h durante un periodo activo (12 por periodo); luego hay un descanso de ~1–2 días. Vuelve a entrar al Firmament para reconfirmar la próxima fête.");

    // Calibrations table columns
    public static string ColWorld => T("World", "Mundo");
    public static string ColNextLocal => T("Next fête (local)", "Próxima fête (local)");
    public static string ColConfidence => T("Confidence", "Fiabilidad");
    public static string ColLastCalibrated => T("Last calibrated", "Última calibración");
    public static string TeleportButton => T("Teleport to Firmament", "Ir al Firmament");
    /// <summary>
    /// This is the window title. ConfigWindow appends an ImGui ### id so the window keeps its
    /// identity when the language changes.
    /// </summary>
    public static string SettingsTitle => T("FeteTimer Settings", "Ajustes de FeteTimer");
    /// <summary>
    /// Shown only as hint text under the URL field; the field's value is never taken from it.
    /// </summary>
    public static string DevUrlExample => T("e.g. http://192.168.88.248:9999/log", "p. ej. http://192.168.88.248:9999/log");

    // ConfigWindow
    public static string HdrAlertChannels => T("Alert channels", "Canales de aviso");
    public static string ChkChat => T("Chat messages", "Mensajes de chat");
    public static string ChkToast => T("Dalamud notifications (toast)", "Notificaciones de Dalamud (toast)");
    public static string ChkSound => T("Sound effect", "Efecto de sonido");
    public static string ChkDtr => T("Show countdown in Server Info bar", "Mostrar la cuenta atrás en la barra de Server Info");

    public static string HdrLeadTimes => T("Lead times", "Antelación");
    /// <summary>
    /// Matches the lead-time list edited in ConfigWindow, where each entry is a number of seconds
    /// and new entries start at 0.
    /// </summary>
    public static string LeadTimesTooltip => T("Seconds before each fête to alert; 0 = at start.", "Segundos antes de cada fête para avisarte; 0 = justo al empezar.");
    public static string BtnAddLead => T("Add lead time", "Añadir antelación");

    public static string HdrSound => T("Sound", "Sonido");
    public static string LblSoundId => T("Sound effect ID", "ID del efecto de sonido");
    public static string BtnTestSound => T("Test sound", "Probar sonido");
    /// <summary>
    /// BtnTestAlert fires every enabled channel at once, while BtnTestSound plays only the sound.
    /// </summary>
    public static string BtnTestAlert => T("Test alert", "Probar aviso");

    public static string HdrAppearance => T("Appearance", "Apariencia");
    public static string AppearanceDesc => T("Shared with every ElveTec plugin.", "Compartido con todos los plugins de ElveTec.");

    public static string HdrDeveloper => T("Developer", "Desarrollo");
    public static string DevDesc => T("Streams live activity + state snapshots to a local log server.", "Envía la actividad y el estado en tiempo real a un servidor de logs local.");
    public static string ChkDevLog => T("Enable dev telemetry", "Activar la telemetría de desarrollo");
    public static string LblDevUrl => T("Log server URL", "URL del servidor de logs");

    /// <summary>
    /// ConfigWindow shows this last, in a faint colour with word wrap, so its length does not widen
    /// the window.
    /// </summary>
    public static string Disclaimer => T(
        "FeteTimer is a passive notifier; it reads in-game timers and sends alerts. It performs no gameplay automation beyond a user-initiated teleport. Use third-party tools at your own risk.",
        "FeteTimer es un notificador pasivo: lee los temporizadores del juego y te avisa. No automatiza nada del juego salvo un teletransporte que inicias tú. Usa herramientas de terceros bajo tu responsabilidad.");

    // Alerts
    public static string AlertTitle => "FeteTimer";
    public static string AlertStartingNow => T("Firmament fête starting now", "La fête del Firmament empieza ahora");
    /// <summary>
    /// countdown arrives already formatted, so only the surrounding sentence is translated.
    /// </summary>
    public static string AlertIn(string countdown) => T($"Firmament fête in {countdown}", $"La fête del Firmament empieza en {countdown}");
    public static string TestAlertMessage => T("Test alert", "Aviso de prueba");

    // DTR
    public static string DtrNow => T("Fête: now", "Fête: ahora");
    /// <summary>
    /// Kept short for the server info bar. Only the fixed prefix and the idle label skip
    /// translation; DtrNow is translated.
    /// </summary>
    public static string DtrCountdown(string countdown) => $"Fête: {countdown}";
    public static string DtrIdle => "Fête";
    public static string Now => T("now", "ahora");
}
