/// <summary>
/// Something a dragged object can be dropped into.
/// </summary>
public interface IDraggableKeeper
{
    bool CanAcceptObject(DraggableObject draggable);
    void AcceptIncomingObject(DraggableObject draggable);
    void RegisterDraggable(DraggableObject draggable);
    void UnregisterDraggable(DraggableObject draggable);
}
