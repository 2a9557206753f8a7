/// <summary>
/// A value with its index, e.g. a mesh vertex and its place in the vertex array (the normals fixes).
/// </summary>
public class IndexedValue<TValue, TIndex>
{
    public TValue Value { get; }
    public TIndex Index { get; }

    public IndexedValue(TValue value, TIndex index)
    {
        Value = value;
        Index = index;
    }
}
