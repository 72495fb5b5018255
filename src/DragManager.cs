/*
 * Holds the single active drag. DraggableObject calls StartDrag, which refuses while another
 * object is held. Each frame after that, the cursor ray is projected onto two planes and the
 * nearer hit goes to the dragged object as its target. On left-button release, a raycast looks for
 * an IDraggableKeeper under the cursor. A keeper that accepts the object takes it; otherwise the
 * object returns to its last placement. The drag is cleared either way.
 */
using UnityEngine;

public class DragManager : MonoBehaviour
{
    public static DragManager Instance;

    [Header("Default Drag Planes")]
    [Header("Main plane of the table")]
    [SerializeField] Transform PointA, PointB, PointC;
    [Header("Plane parallel to the camera")]
    [SerializeField] Transform PointZ;
    [Header("Layer Mask")]
    [SerializeField] LayerMask layerMask;

    private Plane mainPlane;
    private Plane outsidePlane;
    private Camera mainCamera;

    private DraggableObject currentDrag;

    public DraggableObject CurrentDrag => currentDrag;

    private void Awake()
    {
        Application.targetFrameRate = 200;
        // vSync is switched off because Unity ignores targetFrameRate while vSyncCount is above
        // zero.
        QualitySettings.vSyncCount = 0;
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
        mainCamera = Camera.main;
        // The table plane runs through three marker points. The second plane faces the z axis at
        // PointZ's depth.
        mainPlane = new Plane(PointA.position, PointB.position, PointC.position);
        outsidePlane = new Plane(Vector3.forward, new Vector3(0, 0, PointZ.position.z));
    }

    private void Update()
    {
        if (currentDrag == null) return;

        Ray camRay = mainCamera.ScreenPointToRay(Input.mousePosition);

        UpdateDragPosition(camRay);
        HandleMouseRelease(camRay);
    }

    private void UpdateDragPosition(Ray camRay)
    {
        if (!mainPlane.Raycast(camRay, out float mainEnter) || !outsidePlane.Raycast(camRay, out float outsideEnter))
            return;
        // Taking the nearer hit keeps the object on whichever surface the ray meets first. If
        // either plane is missed, the object keeps its previous target.
        float nearerEnter = Mathf.Min(mainEnter, outsideEnter);
        Vector3 rayPoint = camRay.GetPoint(nearerEnter);

        currentDrag.OnDrag(rayPoint);
    }

    private void HandleMouseRelease(Ray ray)
    {
        if (!Input.GetMouseButtonUp(0)) return;
        if (currentDrag == null) return;

        if (TryGetPlacementTarget(ray, out IDraggableKeeper keeper)
            && keeper.CanAcceptObject(currentDrag))
        {
            keeper.AcceptIncomingObject(currentDrag);
        }
        else
        {
            currentDrag.ReturnToLastPlacementPosition();

        }

        currentDrag = null;
    }
    private bool TryGetPlacementTarget(Ray ray, out IDraggableKeeper keeper)
    {
        keeper = null;

        // Only colliders in layerMask count, and the first one hit must itself carry a keeper
        // component.
        return Physics.Raycast(ray, out RaycastHit hitInfo, Mathf.Infinity, layerMask)
            && hitInfo.collider.TryGetComponent(out keeper);
    }

    public void StartDrag(DraggableObject draggable)
    {
        if (currentDrag != null)
            return;

        currentDrag = draggable;
        currentDrag.OnBeginDrag();
    }
}
