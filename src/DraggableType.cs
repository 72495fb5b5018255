/// <summary>
/// The kind of draggable object, matched by a keeper's accepted type.
/// </summary>
public enum DraggableType
{
    Body,
    Arm,
    Leg
}
