/*
 * Holds at most one draggable part of the accepted type on a socket point and feeds body parts to
 * a stats aggregator. AcceptIncomingObject subscribes to the part's drag start, moves the part
 * onto the socket, and reparents it once the move ends. RegisterDraggable and UnregisterDraggable
 * track the held part, the free flag, the collider and the part's rotation motion. When the held
 * part starts being dragged, SeparationPart removes its stats, unparents it and frees the keeper.
 * The drag-start subscription is dropped while the keeper is disabled and restored on enable.
 */
using System;
using UnityEngine;


public class PartsKeeper : MonoBehaviour, IDraggableKeeper
{
    [SerializeField] private BodyStatsAggregator bodyStatsAggregator;
    [SerializeField] private Transform socketPoint;
    [SerializeField] private DraggableType acceptedDraggableType;
    [SerializeField] public SocketType socketType;
    [SerializeField] private bool mirrorX = false;

    public event Action OnPartAttached;
    public event Action OnPartDisattached;

    private DraggableObject currentPart;

    private MotionSwitcher motionSwitcher;

    public bool IsFree => isFree;

    private bool isFree = true;

    private Collider Collider;

    public KeeperType KeeperType => KeeperType.Partskeeper;
    public Transform SocketPoint {
        get {
            // Falls back to the keeper's own transform when no socket point is assigned.
            if (socketPoint != null)
                return socketPoint;
            return transform;
        }
        set => socketPoint = value;
    }
    private void Awake()
    {
        Collider = GetComponent<Collider>();
    }
    public bool CanAcceptObject(DraggableObject draggable)
    {
        // Rejects everything while a part is held, so only one part sits here at a time.
        return draggable.DraggableType == acceptedDraggableType && currentPart == null;
    }
    public void AcceptIncomingObject(DraggableObject draggable)
    {
        // SeparationPart reads currentPart, which is set only by RegisterDraggable, not here.
        draggable.OnDragStart += SeparationPart;
        SnapDraggable(draggable);
        draggable.SetCurrentKeeper(this);
        BodyPart bodyPart = draggable.GetComponent<BodyPart>();

        if (bodyPart != null)
        {
            bodyStatsAggregator.AddPart(bodyPart, socketType);
        }

        OnPartAttached?.Invoke();
    }
    private void ToggleCollider(bool isToggleValue)
    {
        if (Collider != null) Collider.enabled = isToggleValue;
    }
    private void SnapDraggable(DraggableObject draggable)
    {
        Quaternion targetRotation = SocketPoint.rotation;

        // The attach point's local offset is scaled into world units, mirrored on x if needed,
        // rotated by the socket and subtracted, so the attach point lands on the socket. Example:
        // attach at local (0.5,0,0) on a part of lossy scale 2 gives offset (1,0,0); with an
        // unrotated socket at the origin the part goes to (-1,0,0), or to (1,0,0) when mirrored.
        Vector3 scaledLocalOffset = Vector3.Scale(draggable.AttachPoint.localPosition, draggable.transform.lossyScale);

        if (mirrorX)
        {
            scaledLocalOffset.x *= -1;
        }

        Vector3 offsetForTarget = targetRotation * scaledLocalOffset;
        Vector3 targetPosition = SocketPoint.position - offsetForTarget;

        // The x sign is dropped first, so mirroring comes only from mirrorX. Example: part lossy
        // scale (2,2,2) under a socket of (0.5,1,1) gives (4,2,2), or (-4,2,2) when mirrored.
        Vector3 currentScale = draggable.transform.lossyScale;
        currentScale = new Vector3(Mathf.Abs(currentScale.x), currentScale.y, currentScale.z);

        Vector3 socketScale = SocketPoint.lossyScale;
        Vector3 targetScale = new Vector3(
            currentScale.x / socketScale.x * (mirrorX ? -1 : 1),
            currentScale.y / socketScale.y,
            currentScale.z / socketScale.z);

        draggable.MoveToPosition(targetPosition, targetRotation, targetScale);
        draggable.OnReachedTarget += AdoptPart;

        // Reparenting waits for the move to finish; the handler unsubscribes itself so it runs
        // once per snap.
        void AdoptPart()
        {
            draggable.OnReachedTarget -= AdoptPart;
            AdoptPartChild(draggable);
        }
    }

    private void AdoptPartChild(DraggableObject draggable)
    {
        var position = draggable.transform.position;
        var rotation = draggable.transform.rotation;
        // Local scale is put back after parenting, so the part keeps the local scale it had rather
        // than its world size.
        var scale = draggable.transform.localScale;
        
        draggable.transform.SetParent(SocketPoint);
        
        draggable.transform.position = position;
        draggable.transform.rotation = rotation;
        draggable.transform.localScale = scale;
    }
    
    private void AbandonPartChild(DraggableObject draggable)
    {
        var position = draggable.transform.position;
        var rotation = draggable.transform.rotation;
        var lossyScale = draggable.transform.lossyScale;
        
        draggable.transform.SetParent(null);
        
        draggable.transform.position = position;
        draggable.transform.rotation = rotation;
        // Local scale becomes the former world scale with x made positive, undoing a mirror flip.
        draggable.transform.localScale = new Vector3(Mathf.Abs(lossyScale.x), lossyScale.y, lossyScale.z);
    }

    private void SeparationPart()
    {
        currentPart.OnDragStart -= SeparationPart;
        bodyStatsAggregator.RemovePart(socketType);
        AbandonPartChild(currentPart);
        // Unregistering clears currentPart, so it must come after the steps that read it.
        UnregisterDraggable(currentPart);
    }

    public void RegisterDraggable(DraggableObject draggable)
    {
        currentPart = draggable;
        
        MotionSwitcher motionSwitcher = draggable.GetComponent<MotionSwitcher>();
        if (motionSwitcher != null)
        {
            motionSwitcher.ToggleRotationMotion(true);
        }

        // The collider is off while a part is held and on again once the keeper is free.
        ToggleCollider(false);
        isFree = false;
    }

    public void UnregisterDraggable(DraggableObject draggable)
    {
        currentPart = null;
        draggable.ClearCurrentKeeper(this);
        MotionSwitcher motionSwitcher = draggable.GetComponent<MotionSwitcher>();
        if (motionSwitcher != null)
        {
            motionSwitcher.ToggleRotationMotion(false);
        }

        ToggleCollider(true);
        isFree = true;

        OnPartDisattached?.Invoke();
    }

    private void OnEnable()
    {
        if (currentPart == null) return;
        // Removing first keeps a part seated while the keeper was off from being subscribed twice.
        currentPart.OnDragStart -= SeparationPart;
        currentPart.OnDragStart += SeparationPart;
    }

    private void OnDisable()
    {
        // While disabled, dragging the held part does not separate it.
        if (currentPart != null) currentPart.OnDragStart -= SeparationPart;
    }
}
