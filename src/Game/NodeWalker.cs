using System;
using FFXIVClientStructs.FFXIV.Component.GUI;

namespace FeteTimer.Game;

/// <summary>
/// Node-tree walking helpers for AtkUnitBase-based calibration sources.
/// </summary>
internal static partial class NodeWalker
{
    /// <summary>
    /// Walk every text node reachable from <paramref name="addon"/>'s root node tree
    /// and invoke <paramref name="visit"/> for each (node id, decoded text).
    /// </summary>
    internal static unsafe void WalkTextNodes(AtkUnitBase* addon, Action<uint, string> visit)
    {
        // A null addon or a null root node means there is nothing to visit; the callback is then
        // never invoked.
        if (addon == null || addon->RootNode == null) return;
        Walk(addon->RootNode, 0, visit);
    }
}
