/*
 * Enables or disables the DraggableObject and RotatingObject found on this object in Awake. A
 * disabled DraggableObject stops running Update, so it ignores clicks. Each toggle does nothing
 * when its component is absent.
 */
using UnityEngine;

public class MotionSwitcher : MonoBehaviour
{
    private DraggableObject draggableMotion;
    private RotatingObject rotatingMotion;

    private void Awake()
    {
        draggableMotion = GetComponent<DraggableObject>();
        rotatingMotion = GetComponent<RotatingObject>();
    }

    public void ToggleDragMotion(bool isToggleValue)
    {
        if (draggableMotion == null)
            return;
        draggableMotion.enabled = isToggleValue;
    }
    public void ToggleRotationMotion(bool isToggleValue)
    {
        if (rotatingMotion == null)
            return;
        rotatingMotion.enabled = isToggleValue;
    }
}
