// Stand-in for Dalamud's ImGui bindings and its window system. No renderer is rebuilt: a drawn frame
// prints as text, each open window's title and then one line per widget, and a click or a typed value
// that the host was given is applied, on the next frame, to the widget whose label or ###/## id
// matches. Pushed style colours and sizes are kept on stacks, and each window prints those in force.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using Dalamud.Bindings.ImGui;

namespace Dalamud.Bindings.ImGui
{
    public enum ImGuiCol
    {
        Text,
        TextDisabled,
        WindowBg,
        FrameBg,
        TitleBgActive,
        Button,
        Header,
    }

    public enum ImGuiStyleVar
    {
        WindowPadding,
        WindowRounding,
        FrameRounding,
        ItemSpacing,
    }

    [Flags]
    public enum ImGuiTableFlags
    {
        None = 0,
        RowBg = 1,
        Borders = 2,
        SizingStretchProp = 4,
    }

    [Flags]
    public enum ImGuiColorEditFlags
    {
        None = 0,
        NoInputs = 1,
        AlphaBar = 2,
        AlphaPreviewHalf = 4,
    }

    public static class ImGui
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Clicks (null) and typed values waiting for the next frame, by label or id.</summary>
        private static readonly Dictionary<string, string?> Inputs = new();
        private static readonly HashSet<string> OpenHeaders = new();
        private static readonly List<(string Key, string Value)> Colors = new();
        private static readonly List<(string Key, string Value)> Vars = new();
        private static readonly List<string> Columns = new();
        private static readonly StringBuilder Line = new();
        private static TextWriter output = TextWriter.Null;

        /// <summary>What joins the next widget to the line being printed; null starts a new line.</summary>
        private static string? join;
        private static int indent, disabled, cell;

        public static void TextUnformatted(string text) => Emit(text);

        public static void TextWrapped(string text) => Emit(text);

        public static void TextDisabled(string text) => Emit(text);

        public static void TextColored(Vector4 color, string text) => Emit(text);

        public static void Separator() => Emit("----");

        public static void Spacing() => join = null;

        public static void SameLine() => join = "  ";

        public static void Indent() => indent++;

        public static void Unindent() => indent--;

        public static void SetNextItemWidth(float width)
        {
        }

        /// <summary>There is no mouse, so nothing is ever hovered.</summary>
        public static bool IsItemHovered() => false;

        public static void SetTooltip(string text)
        {
        }

        public static bool Button(string label)
        {
            var clicked = Take(label, out _);
            Emit($"[{label}]");
            return clicked;
        }

        public static bool SmallButton(string label) => Button(label);

        public static bool Checkbox(string label, ref bool value)
        {
            var clicked = Take(label, out _);
            if (clicked) value = !value;
            Emit($"[{(value ? "x" : " ")}] {label}");
            return clicked;
        }

        /// <summary>Shut until clicked; a click opens or shuts it for the frames after.</summary>
        public static bool CollapsingHeader(string label)
        {
            if (Take(label, out _) && !OpenHeaders.Remove(Id(label))) OpenHeaders.Add(Id(label));
            var open = OpenHeaders.Contains(Id(label));
            Emit($"{(open ? "v" : ">")} {label} ({(open ? "open" : "shut")})");
            return open;
        }

        public static bool InputInt(string label, ref int value)
            => Edit(label, ref value, s => int.Parse(s, Inv), v => v.ToString(Inv));

        public static bool InputText(string label, ref string value, int maxLength)
            => Edit(label, ref value, s => s, v => v);

        public static bool ColorEdit4(string label, ref Vector4 value, ImGuiColorEditFlags flags)
            => Edit(label, ref value, ParseHex, Hex);

        public static bool DragFloat(string label, ref float value, float speed, float min, float max, string format)
            => Edit(label, ref value, s => Math.Clamp(float.Parse(s, Inv), min, max), v => v.ToString("F" + format[2], Inv));

        public static bool DragFloat2(string label, ref Vector2 value, float speed, float min, float max, string format)
            => Edit(
                label,
                ref value,
                s => Vector2.Clamp(new Vector2(s.Split(',').Select(p => float.Parse(p, Inv)).ToArray()), new(min), new(max)),
                v => v.X.ToString("F" + format[2], Inv) + "," + v.Y.ToString("F" + format[2], Inv));

        public static void TableSetupColumn(string label) => Columns.Add(label);

        public static void TableHeadersRow() => Emit(string.Join(" | ", Columns));

        public static void TableNextRow() => cell = 0;

        public static void TableNextColumn() => join = cell++ == 0 ? null : " | ";

        public static void PushStyleColor(ImGuiCol idx, Vector4 color) => Colors.Add((idx.ToString(), Hex(color)));

        public static void PushStyleVar(ImGuiStyleVar idx, float value) => Vars.Add((idx.ToString(), value.ToString(Inv)));

        public static void PushStyleVar(ImGuiStyleVar idx, Vector2 value) => Vars.Add((idx.ToString(), $"{value.X.ToString(Inv)},{value.Y.ToString(Inv)}"));

        /// <summary>Pops that many colours; popping more than were pushed fails, as in ImGui.</summary>
        public static void PopStyleColor(int count = 1) => Colors.RemoveRange(Colors.Count - count, count);

        public static void PopStyleVar(int count = 1) => Vars.RemoveRange(Vars.Count - count, count);

        /// <summary>Starts a host with no frame state left from an earlier one.</summary>
        internal static void Reset(TextWriter writer)
        {
            output = writer;
            Inputs.Clear();
            OpenHeaders.Clear();
            Colors.Clear();
            Vars.Clear();
            indent = disabled = 0;
        }

        /// <summary>A click (null value) or a typed value for the widget with that label or id.</summary>
        internal static void Input(string label, string? value) => Inputs[label] = value;

        /// <summary>Ends a frame: input that found no widget is dropped, and the style stacks must be empty.</summary>
        internal static void EndFrame()
        {
            End();
            Inputs.Clear();
            if (Colors.Count + Vars.Count > 0)
                throw new InvalidOperationException("ImGui: style stack not empty at the end of the frame");
        }

        internal static void Begin(string name)
        {
            End();
            output.WriteLine($"== {Shown(name)} ==");
            var style = Colors.Concat(Vars).GroupBy(s => s.Key).Select(g => $"{g.Key}={g.Last().Value}").ToList();
            Emit("style: " + (style.Count == 0 ? "(none)" : string.Join(" ", style)));
        }

        internal static void End()
        {
            join = null;
            Emit(string.Empty);
        }

        internal static void BeginDisabled(bool on) => disabled += on ? 1 : 0;

        internal static void EndDisabled(bool on) => disabled -= on ? 1 : 0;

        internal static void BeginTable()
        {
            Columns.Clear();
            cell = 0;
        }

        private static string Hex(Vector4 c)
            => "#" + string.Concat(new[] { c.X, c.Y, c.Z, c.W }.Select(f => ((int)MathF.Round(f * 255)).ToString("X2")));

        private static Vector4 ParseHex(string hex)
        {
            var v = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
            return new Vector4(v >> 24, (v >> 16) & 255, (v >> 8) & 255, v & 255) / 255f;
        }

        /// <summary>Applies a typed value to an input widget and prints it.</summary>
        private static bool Edit<T>(string label, ref T value, Func<string, T> parse, Func<T, string> show)
        {
            var typed = Take(label, out var text) && text is not null;
            if (typed) value = parse(text!);
            Emit($"{label}: {show(value)}");
            return typed;
        }

        /// <summary>Takes the waiting input meant for this widget, unless the widget is disabled.</summary>
        private static bool Take(string label, out string? value)
        {
            value = null;
            var key = Inputs.Keys.FirstOrDefault(k => k == label || k == Id(label) || k == Shown(label));
            if (disabled > 0 || key is null) return false;
            value = Inputs[key];
            return Inputs.Remove(key);
        }

        private static string Id(string label)
        {
            var cut = label.IndexOf("##", StringComparison.Ordinal);
            return cut < 0 ? label : label[cut..].TrimStart('#');
        }

        private static string Shown(string label)
        {
            var cut = label.IndexOf("##", StringComparison.Ordinal);
            return cut < 0 ? label : label[..cut];
        }

        /// <summary>Adds one widget to the printed frame, on a new line unless joined to the last one.</summary>
        private static void Emit(string text)
        {
            if (join is null && Line.Length > 0)
            {
                output.WriteLine(Line.ToString().TrimEnd());
                Line.Clear();
            }

            if (text.Length == 0) return;
            Line.Append(Line.Length == 0 ? new string(' ', 2 * (indent + 1)) : join);
            Line.Append(text).Append(disabled > 0 ? " (disabled)" : string.Empty);
            join = null;
        }
    }
}

namespace Dalamud.Interface.Utility.Raii
{
    /// <summary>Scoped pushes and begins, ended on Dispose.</summary>
    public static class ImRaii
    {
        public static IDisposable PushColor(ImGuiCol idx, Vector4 color)
        {
            ImGui.PushStyleColor(idx, color);
            return new EndObject(() => ImGui.PopStyleColor());
        }

        /// <summary>Widgets drawn inside are marked disabled and ignore input.</summary>
        public static IDisposable Disabled(bool disabled)
        {
            ImGui.BeginDisabled(disabled);
            return new EndObject(() => ImGui.EndDisabled(disabled));
        }

        public static EndObject Table(string id, int columns, ImGuiTableFlags flags)
        {
            ImGui.BeginTable();
            return new EndObject(ImGui.End);
        }

        /// <summary>Ends its scope on Dispose; true when its contents are to be drawn.</summary>
        public sealed class EndObject(Action end) : IDisposable
        {
            public static implicit operator bool(EndObject scope) => true;

            public void Dispose() => end();
        }
    }
}

namespace Dalamud.Interface.Windowing
{
    /// <summary>A window that the window system draws while it is open.</summary>
    public abstract class Window(string name)
    {
        public string WindowName { get; } = name;

        public bool IsOpen { get; set; }

        public WindowSizeConstraints? SizeConstraints { get; set; }

        public void Toggle() => this.IsOpen = !this.IsOpen;

        public abstract void Draw();

        public struct WindowSizeConstraints
        {
            public Vector2 MinimumSize { get; set; }

            public Vector2 MaximumSize { get; set; }
        }
    }

    public sealed class WindowSystem
    {
        private readonly List<Window> windows = new();

        public WindowSystem(string imNamespace)
        {
        }

        public void AddWindow(Window window) => this.windows.Add(window);

        public void RemoveAllWindows() => this.windows.Clear();

        /// <summary>Draws every open window, each under its printed title.</summary>
        public void Draw()
        {
            foreach (var window in this.windows.Where(w => w.IsOpen))
            {
                ImGui.Begin(window.WindowName);
                window.Draw();
                ImGui.End();
            }
        }
    }
}
