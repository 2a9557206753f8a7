/// <summary>
/// A key with what it groups, e.g. a vertex position and the indexed vertices at it (the normals fixes).
/// </summary>
public class Group<TKey, TIndex>
{
    public TKey Key { get; }
    public TIndex Index { get; }

    public Group(TKey key, TIndex index)
    {
        Key = key;
        Index = index;
    }
}
