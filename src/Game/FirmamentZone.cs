using System;

namespace FeteTimer.Game;

/// <summary>
/// Firmament zone identification.
/// </summary>
public static class FirmamentZone
{
    /// <summary>"Foundation" aetheryte, Firmament.</summary>
    public const uint FoundationAetheryteId = 70;

    /// <summary>
    /// TerritoryType ids considered "Firmament".
    /// </summary>
    public static readonly ushort[] TerritoryTypeIds = { 886 };

    /// <summary>
    /// Linear lookup over a very small id list; adding a territory only means extending the array.
    /// </summary>
    public static bool IsInFirmament(ushort territory)
    {
        return Array.IndexOf(TerritoryTypeIds, territory) >= 0;
    }
}
