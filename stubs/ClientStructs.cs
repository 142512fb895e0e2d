// Stand-in for FFXIVClientStructs, the layouts of the game's native structures: only the fields and
// calls that FeteTimer uses. PluginHost lays these structures out in native memory, so the plugin's
// pointer code runs on them as written.
using Dalamud;

namespace FFXIVClientStructs.FFXIV.Component.GUI
{
    public enum NodeType : ushort
    {
        Res = 1,
        Text = 3,
    }

    /// <summary>A node of an addon's tree: its first child and its next sibling.</summary>
    public unsafe struct AtkResNode
    {
        public uint NodeId;
        public NodeType Type;
        public AtkResNode* ChildNode;
        public AtkResNode* NextSiblingNode;
    }

    /// <summary>A text node: a node followed by its text.</summary>
    public struct AtkTextNode
    {
        public AtkResNode AtkResNode;
        public Utf8String NodeText;
    }

    public struct Utf8String
    {
        public CStringPointer StringPtr;
    }

    /// <summary>A pointer to UTF-8 text ending in a zero byte.</summary>
    public unsafe struct CStringPointer
    {
        public byte* Value;

        public bool HasValue => this.Value != null;
    }

    /// <summary>An addon (a game window) and its node tree.</summary>
    public unsafe struct AtkUnitBase
    {
        public AtkResNode* RootNode;
        public bool IsVisible;

        /// <summary>The first text node of the tree with that id, or null.</summary>
        public AtkTextNode* GetTextNodeById(uint nodeId) => Find(this.RootNode, nodeId);

        private static AtkTextNode* Find(AtkResNode* node, uint nodeId)
        {
            for (; node != null; node = node->NextSiblingNode)
            {
                if (node->NodeId == nodeId && node->Type == NodeType.Text) return (AtkTextNode*)node;
                var found = Find(node->ChildNode, nodeId);
                if (found != null) return found;
            }

            return null;
        }
    }
}

namespace FFXIVClientStructs.FFXIV.Client.Game.Fate
{
    public enum FateState : byte
    {
        Running,
        Ended,
    }

    /// <summary>One fate: its state, start time (Unix seconds) and duration in seconds.</summary>
    public struct FateContext
    {
        public FateState State;
        public int StartTimeEpoch;
        public short Duration;
    }

    public unsafe struct FateManager
    {
        /// <summary>The fate the player is in, or null.</summary>
        public FateContext* CurrentFate;

        /// <summary>The game's one FateManager, or null when no game is loaded.</summary>
        public static FateManager* Instance() => PluginHost.Current is { } host ? host.FateManager : null;
    }
}

namespace FFXIVClientStructs.FFXIV.Client.UI
{
    public static class UIGlobals
    {
        /// <summary>Plays one of the game's chat sound effects; the host prints it as a [sound] line.</summary>
        public static bool PlayChatSoundEffect(uint effectId)
        {
            PluginHost.Current?.Write($"[sound] effect {effectId}");
            return PluginHost.Current is not null;
        }
    }
}
