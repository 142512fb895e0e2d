using System;
using Dalamud.Memory;
using FFXIVClientStructs.FFXIV.Component.GUI;

namespace FeteTimer.Game;

internal static partial class NodeWalker
{
    /// <summary>
    /// Deepest level of the walk, counting children and siblings; a broken or looping tree stops
    /// here instead of running away.
    /// </summary>
    private const int MaxDepth = 512;

    /// <summary>
    /// Visit <paramref name="node"/>, then its children, then its later siblings, invoking
    /// <paramref name="visit"/> for each text node with its id and its text, read the way
    /// ToDoListCalibrationSource reads a node's text.
    /// </summary>
    private static unsafe void Walk(AtkResNode* node, int depth, Action<uint, string> visit)
    {
        if (node == null || depth > MaxDepth) return;

        if (node->Type == NodeType.Text)
        {
            var textNode = (AtkTextNode*)node;
            visit(node->NodeId, textNode->NodeText.StringPtr.HasValue
                ? MemoryHelper.ReadSeStringNullTerminated((nint)textNode->NodeText.StringPtr.Value).TextValue
                : string.Empty);
        }

        Walk(node->ChildNode, depth + 1, visit);
        Walk(node->NextSiblingNode, depth + 1, visit);
    }
}
