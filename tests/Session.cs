using System;
using System.IO;
using System.Threading;
using Dalamud;

// The plugin and the stand-in host keep static state, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FeteTimer.Tests;

/// <summary>FeteTimer loaded through the stand-in host on its own config folder, driven by typed lines.</summary>
internal sealed class Session : IDisposable
{
    private readonly StringWriter output = new();
    private PluginHost host = null!;
    private bool loaded;

    public Session(string? folder = null)
    {
        this.Folder = folder ?? Directory.CreateTempSubdirectory("fetetimer").FullName;
        this.Start();
    }

    public string Folder { get; }

    /// <summary>Runs the lines and returns what the host printed meanwhile.</summary>
    public string Run(params string[] lines)
    {
        var start = this.output.ToString().Length;
        foreach (var line in lines)
            this.loaded &= this.host.Run(line);
        return this.output.ToString()[start..];
    }

    /// <summary>Quits, then loads the plugin again on the same config folder.</summary>
    public string Restart()
    {
        var said = this.Run("quit");
        this.Start();
        return said;
    }

    /// <summary>Waits up to five seconds for the host to print <paramref name="text"/> from another thread.</summary>
    public bool WaitFor(string text)
    {
        for (var i = 0; i < 50 && !this.output.ToString().Contains(text); i++) Thread.Sleep(100);
        return this.output.ToString().Contains(text);
    }

    public void Dispose()
    {
        if (this.loaded) this.host.Run("quit");
        Directory.Delete(this.Folder, true);
    }

    private void Start()
    {
        this.host = new PluginHost(this.Folder, this.output);
        this.host.Load<Plugin>();
        this.loaded = true;
    }
}
