// Stand-in for Lumina, the reader of the game's data sheets: only the World row that the player's
// CurrentWorld needs, filled by the host from the `login` line.
namespace Lumina.Excel
{
    /// <summary>A reference to a sheet row and the row itself.</summary>
    public readonly struct RowRef<T>(uint rowId, T value)
    {
        public uint RowId => rowId;

        public T Value => value;
    }
}

namespace Lumina.Excel.Sheets
{
    /// <summary>A row of the World sheet.</summary>
    public readonly struct World(string name)
    {
        public Lumina.Text.ReadOnly.ReadOnlySeString Name => new(name);
    }
}

namespace Lumina.Text.ReadOnly
{
    /// <summary>Game text as read from a sheet.</summary>
    public readonly struct ReadOnlySeString(string text)
    {
        public string ExtractText() => text;
    }
}
