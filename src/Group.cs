/// <summary>
/// A key with what it groups, e.g. a vertex position and the indexed vertices at it (the normals fixes).
/// </summary>
public class Group<TKey, TItems>
{
    public TKey Key { get; }
    public TItems Items { get; }

    public Group(TKey key, TItems items)
    {
        Key = key;
        Items = items;
    }
}
