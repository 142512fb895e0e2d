namespace FeteTimer.IPC;

/// <summary>
/// Teleport backend for the one-click travel action.
/// </summary>
public interface ITeleportBackend
{
    bool Installed { get; }

    /// <summary>Teleport toward the Firmament. Best-effort; returns false if unavailable.</summary>
    bool TryTeleportToFirmament();

    string Name { get; }
}
