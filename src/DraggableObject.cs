/*
 * Moves one clickable object. A left click whose ray hits this object's own collider asks
 * DragManager to start a drag. DragManager then feeds target points through OnDrag, and Update
 * eases the object toward them with SmoothDamp while spinning it or turning it to the camera. A
 * finished drag either tweens the object to a keeper's pose through MoveToPosition or arcs it back
 * to its saved placement pose. Every move first stops the running sequence and transform tweens,
 * so only one motion runs at a time.
 */
using System;
using UnityEngine;
using PrimeTween;

public class DraggableObject : MonoBehaviour
{
    [Header("Draggable Settings")]
    [SerializeField] DraggableType draggableType;
    [SerializeField] LayerMask layerMask;

    [Header("Movement Settings")]
    [SerializeField] private float dragSmoothTime = 0.1f;
    [SerializeField] private float targetSmoothTime = 0.25f;
    [SerializeField] private bool isRotaiting = true;
    [SerializeField] private float rotationSpeed = 25f;

    [Header("Attachment")]
    [SerializeField] Transform attachPoint;
    [SerializeField] DirectionType rotationAxis;
    [SerializeField] float moveToTargetMinY;
    [SerializeField] bool isLookAtCamera;
    [SerializeField] bool isCanStartDrag;
    [SerializeField] bool isDefaultColliderStatus;

    [Header("Trail Settings")]
    [SerializeField] private ParticleSystem trailParticles;
    [SerializeField] private float maxSpeed = 9f;
    [SerializeField] private float moveToTargetdiveSpeed = 2.2f;
    [SerializeField] private float maxEmissionRate = 25f;

    /// <summary>
    /// The pose the object arcs back to when a drop is rejected. It is seeded from the scene pose
    /// in Awake and replaced through SetPlacementPosition.
    /// </summary>
    private Vector3 lastPlacementPosition;
    private Quaternion lastPlacementRotation;

    /// <summary>
    /// SmoothDamp's running velocity. It is zeroed whenever a move starts, so leftover momentum
    /// does not carry over.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private Vector3 lastPosition;
    private Vector3 targetPosition;
    private Vector3 defaultScale;
    private float currentSpeed;
    private bool isDragging;
    private Sequence _moveSequence;
    private IDraggableKeeper currentKeeper;

    private Collider Collider;
    private Camera mainCamera;

    public DraggableType DraggableType => draggableType;
    public Transform AttachPoint => attachPoint;

    public event Action OnDragStart;
    public event Action OnReachedTarget;

    public event Action<DraggableObject> OnReturnedToLastPosition;

    #region Unity Methods

    private void Awake()
    {
        SaveLastPlacementPosition();
        defaultScale = transform.localScale;

        mainCamera = Camera.main;
        Collider = GetComponent<Collider>();

        // A click only registers when the raycast hits this collider, so the collider's starting
        // state decides whether the object can be grabbed at first.
        ToggleCollider(isDefaultColliderStatus);
    }

    private void Update()
    {
        UpdateSpeed();
        UpdateTrailEmission();

        // Every instance raycasts on the press frame. Only the one whose own collider is the first
        // hit starts a drag.
        if (Input.GetMouseButtonDown(0) &&
            Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hitInfo, Mathf.Infinity, layerMask) &&
            hitInfo.collider == Collider)
            MouseDown();


        if (isDragging)
            DragUpdate();

    }
    #endregion

    private void MouseDown()
    {
        if (!isCanStartDrag) return;

        DragManager.Instance.StartDrag(this);
    }

    public void SetCurrentKeeper(IDraggableKeeper keeper)
    {
        // Setting the keeper it already has does nothing, so no keeper is registered twice.
        if (currentKeeper == keeper)
            return;

        currentKeeper?.UnregisterDraggable(this);
        currentKeeper = keeper;
        keeper.RegisterDraggable(this);
    }

    /// <summary>
    /// Only the keeper currently held can clear itself, so a late call from a keeper the object has
    /// already left does nothing. Unlike SetCurrentKeeper, this does not unregister.
    /// </summary>
    public void ClearCurrentKeeper(IDraggableKeeper keeper)
    {
        if (currentKeeper != keeper)
            return;

        currentKeeper = null;
    }

    public void OnBeginDrag()
    {
        // Cancels any running return or placement tween; otherwise it would keep overwriting the
        // position SmoothDamp is steering.
        StopMovement();

        isDragging = true;
        // The target starts at the current position, so the object holds still until the first
        // OnDrag point arrives.
        targetPosition = transform.position;
        lastPosition = transform.position;

        PlayTrail(true);
        OnDragStart?.Invoke();
    }

    public void OnDrag(Vector3 position)
    {
        if (!isDragging) return;
        targetPosition = position;
    }

    public void OnEndDrag()
    {
        isDragging = false;
        PlayTrail(false);
    }

    #region Public Movements Methods

    private void DragUpdate()
    {
        SmoothMove(targetPosition, dragSmoothTime);
        UpdateRotation();
    }

    /// <summary>
    /// Takes the pivot-to-attach-point offset in local space, rotates it by targetRotation and
    /// negates it. Adding the result to a point P puts the pivot where the attach point would land
    /// on P at that rotation.
    /// </summary>
    public Vector3 GetAttachOffsetForRotation(Quaternion targetRotation)
    {
        Vector3 attachOffset = attachPoint.position - transform.position;
        Vector3 attachOffsetLocal =
            Quaternion.Inverse(transform.rotation) * attachOffset;

        return -(targetRotation * attachOffsetLocal);
    }

    public void MoveToPosition(Vector3 position, Quaternion rotation, Vector3? targetScale = null)
    {
        StopMovement();
        // Clicks stay off for the whole tween and come back in OnComplete, so the object cannot be
        // grabbed mid-flight.
        CanStartDrag(false);
        isDragging = false;
        OnReturnedToLastPosition = null; // сброс событий об успешном размещении

        ResetVelocity();

        _moveSequence = Sequence.Create(cycles: 1)
                        .Group(Tween.Position(transform, position, targetSmoothTime, Ease.OutSine))
                        .Group(Tween.Rotation(transform, rotation, targetSmoothTime, Ease.OutSine));

        if (targetScale != null)
            _moveSequence.Group(Tween.Scale(transform, targetScale.Value, targetSmoothTime, Ease.OutSine));

        _moveSequence.OnComplete(() => { ReachedTarget(); CanStartDrag(true); });
    }

    public void ReturnToLastPlacementPosition()
    {
        StopMovement();

        isDragging = false;
        ResetVelocity();

        Vector3 start = transform.position;
        Vector3 end = lastPlacementPosition;

        // The duration grows with distance: 1.1 units at speed 2.2 gives 0.5 s. A distance of 0.2
        // units gives 0.09 s, which is clamped up to 0.3 s, and long moves cap at 1.5 s.
        float duration = Mathf.Clamp(
        Vector3.Distance(start, end) / moveToTargetdiveSpeed,
        0.3f,
        1.5f
    );
        // точка дуги над промежуточной серединой
        Vector3 mid = Vector3.Lerp(start, end, 0.5f);
        // The control point sits at least 0.2 above the higher end and never below
        // moveToTargetMinY. For example, start y 1, end y 0.5 and min 0 give 1.2.
        mid.y = Mathf.Max(
          moveToTargetMinY,
          Mathf.Max(start.y, end.y) + 0.2f
        );

        _moveSequence = Sequence.Create(cycles: 1)
            .Group(
                Tween.Custom(0f, 1f, duration, t =>
                {
                    // The nested lerps trace a quadratic Bézier, so the path never reaches the
                    // control height. With y values 1, 1.2 and 0.5, the height at t = 0.5 is (1 +
                    // 2·1.2 + 0.5) / 4 = 0.975.
                    Vector3 p1 = Vector3.Lerp(start, mid, t);
                    Vector3 p2 = Vector3.Lerp(mid, end, t);
                    transform.position = Vector3.Lerp(p1, p2, t);
                }, Ease.InOutSine)
            )
            .Group(Tween.Rotation(transform, lastPlacementRotation, duration, Ease.InOutSine))
            .OnComplete(() =>
            {
                // Snaps to the exact saved pose first, then stops the trail through OnEndDrag and
                // notifies listeners.
                transform.SetPositionAndRotation(lastPlacementPosition, lastPlacementRotation);
                OnEndDrag();
                ReachedTarget();
                OnReturnedToLastPosition?.Invoke(this);
            });

    }

    public void StopMovement()
    {
        _moveSequence.Stop();
        // This also stops a scale tween started by SetScaleWithTween.
        Tween.StopAll(transform);
        isDragging = false;
        ResetVelocity();
    }
    #endregion

    #region Private Methods

    private void UpdateRotation()
    {
        RotateObject(rotationSpeed);
        LookAtCameraRotation();
    }


    private void ReachedTarget()
    {
        OnReachedTarget?.Invoke();
    }

    private void SaveLastPlacementPosition()
    {
        lastPlacementPosition = transform.position;
        lastPlacementRotation = transform.rotation;
    }

    private void SmoothMove(Vector3 target, float smoothTime)
    {
        transform.position = Vector3.SmoothDamp(
            transform.position,
            target,
            ref velocity,
            smoothTime
        );
    }

    private Vector3 GetAxisVector()
    {
        return rotationAxis switch
        {
            DirectionType.Up => Vector3.up,
            DirectionType.Right => Vector3.right,
            DirectionType.Forward => Vector3.forward,
            DirectionType.Down => Vector3.down,
            DirectionType.Left => Vector3.left,
            DirectionType.Back => Vector3.back,
            _ => Vector3.up,
        };
    }

    private void RotateObject(float speed)
    {
        // Spinning and camera-facing exclude each other. Spinning needs isRotaiting without
        // isLookAtCamera, facing needs the reverse, and when both are set neither runs.
        if (!isRotaiting || isLookAtCamera)
            return;

        transform.Rotate(GetAxisVector(), speed * Time.deltaTime);
    }

    private void LookAtCameraRotation()
    {
        if (!isLookAtCamera || isRotaiting)
            return;

        transform.LookAt(mainCamera.transform);
        // LookAt points local forward at the camera; the extra -90° turn about Y sets which side
        // of the model faces it.
        transform.Rotate(0, -90, 0);
    }



    private void ResetVelocity()
    {
        velocity = Vector3.zero;
    }

    private void UpdateSpeed()
    {
        // Speed in units per second from this frame's movement. It is measured whether or not a
        // drag is active, so tweened moves feed the trail too.
        currentSpeed = (transform.position - lastPosition).magnitude / Time.deltaTime;
        lastPosition = transform.position;
    }


    private void UpdateTrailEmission()
    {
        if (trailParticles == null) return;

        var emission = trailParticles.emission;

        // Emission rises linearly up to maxSpeed. At 4.5 units/s with maxSpeed 9 and
        // maxEmissionRate 25, the rate is 12.5.
        emission.rateOverTime = Mathf.Lerp(
            0f,
            maxEmissionRate,
            Mathf.Clamp01(currentSpeed / maxSpeed)
        );
    }

    private void PlayTrail(bool play)
    {
        if (trailParticles == null) return;

        if (play)
        {
            trailParticles.Play();
            return;
        }

        trailParticles.Stop();
    }

    public void SetPlacementPosition(Vector3 position, Quaternion rotation)
    {
        lastPlacementPosition = position;
        lastPlacementRotation = rotation;
    }

    public Vector3 GetPlacementPosition()
    {
        return lastPlacementPosition;
    }

    #endregion

    public void SetDefaultScale()
    {
        transform.localScale = defaultScale;
    }

    public void SetScaleWithTween(Vector3 newScale, float duration)
    {
        // newScale is a per-axis factor on the scale captured in Awake. For example, default (2,
        // 2, 2) times (0.5, 0.5, 0.5) gives (1, 1, 1). Targets within 0.01 of the current scale
        // are skipped.
        Vector3 newFullScale = Vector3.Scale(defaultScale, newScale);

        if (Vector3.Distance(transform.localScale, newFullScale) <= 0.01f)
            return;

        Tween.Scale(transform, newFullScale, duration, Ease.InOutSine);
    }



    public void CanStartDrag(bool isCan)
    {
        // The collider and the flag change together because a click needs both the raycast hit and
        // the flag.
        ToggleCollider(isCan);
        isCanStartDrag = isCan;
    }
    private void ToggleCollider(bool isToggleValue)
    {
        if (Collider != null)
            Collider.enabled = isToggleValue;
    }

    /// <summary>
    /// Leaves the keeper's registry and drops all subscribers, so nothing calls back into a
    /// destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        _moveSequence.Stop();
        currentKeeper?.UnregisterDraggable(this);
        OnDragStart = null;
        OnReachedTarget = null;
        OnReturnedToLastPosition = null;
    }

    private enum DirectionType
    {
        Up,
        Right,
        Forward,
        Down,
        Left,
        Back
    }
}
