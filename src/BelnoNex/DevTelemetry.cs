using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BelnoNex;

/// <summary>
/// Developer telemetry: streams activity lines and state snapshots, as plain-text HTTP POSTs, to a
/// log server. It sends only while its enabled getter is true and its URL getter names a URL; both
/// are read at each call, so a settings change takes effect at once.
/// </summary>
public sealed class DevTelemetry : IDisposable
{
    private readonly string pluginName;
    private readonly Func<bool> enabled;
    private readonly Func<string> url;
    private readonly Action<string> error;
    private readonly HttpClient http = new();
    private readonly CancellationTokenSource stop = new();
    private readonly object sendLock = new();

    /// <summary>The last send queued; each new one waits for it, so lines arrive in the order logged.</summary>
    private Task lastSend = Task.CompletedTask;
    private long lastSnapshotTick;

    public DevTelemetry(string pluginName, Func<bool> enabled, Func<string> url, Action<string> error)
    {
        this.pluginName = pluginName;
        this.enabled = enabled;
        this.url = url;
        this.error = error;
    }

    private bool On => !this.stop.IsCancellationRequested && this.enabled() && !string.IsNullOrEmpty(this.url());

    /// <summary>
    /// Queues one line, tagged with the plugin name, and returns at once: the framework thread that
    /// logs never waits for the network.
    /// </summary>
    public void Log(string line)
    {
        if (this.On) this.Queue(line);
    }

    /// <summary>
    /// Called every frame: logs <paramref name="build"/>'s text at most once per
    /// <paramref name="intervalMs"/>, and calls <paramref name="build"/> only when a send is due.
    /// </summary>
    public void Snapshot(Func<string> build, int intervalMs)
    {
        if (!this.On || Environment.TickCount64 - this.lastSnapshotTick < intervalMs) return;
        this.lastSnapshotTick = Environment.TickCount64;
        this.Queue(build());
    }

    /// <summary>Stops all sending: queued lines are dropped and a send in flight is cancelled.</summary>
    public void Dispose()
    {
        this.stop.Cancel();
        this.http.Dispose();
    }

    /// <summary>Queues the tagged line behind the last send, to the URL in force now.</summary>
    private void Queue(string line)
    {
        var target = this.url();
        var body = $"[{this.pluginName}] {line}";
        lock (this.sendLock)
            this.lastSend = this.lastSend.ContinueWith(_ => this.PostAsync(target, body), TaskScheduler.Default).Unwrap();
    }

    /// <summary>Posts one line; a failure goes to the error callback, never to the caller.</summary>
    private async Task PostAsync(string target, string body)
    {
        if (this.stop.IsCancellationRequested) return;
        try
        {
            using var content = new StringContent(body, Encoding.UTF8, "text/plain");
            using var response = await this.http.PostAsync(target, content, this.stop.Token);
            if (!response.IsSuccessStatusCode)
                this.error($"{target} answered {(int)response.StatusCode} {response.ReasonPhrase}");
        }
        catch (Exception ex)
        {
            if (!this.stop.IsCancellationRequested) this.error($"{target}: {ex.Message}");
        }
    }
}
