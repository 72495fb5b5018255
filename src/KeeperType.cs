/// <summary>
/// The kind of keeper that holds a draggable.
/// </summary>
public enum KeeperType
{
    Partskeeper
}
