/// <summary>
/// A cell of the pets' navigation grid. Exactly two short fields, so a local can be filled field
/// by field before use (AStarCells does).
/// </summary>
public struct Vector2i
{
    public short x;
    public short y;

    public Vector2i(int x, int y)
    {
        this.x = (short)x;
        this.y = (short)y;
    }

    public void Set(int x, int y)
    {
        this.x = (short)x;
        this.y = (short)y;
    }

    public static bool operator ==(Vector2i a, Vector2i b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Vector2i a, Vector2i b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Vector2i && this == (Vector2i)obj;
    }

    public override int GetHashCode()
    {
        return (x << 16) ^ (ushort)y;
    }
}
