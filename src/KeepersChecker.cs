/*
 * Allows dragging on this object only while every listed keeper reports being free. It rechecks
 * each time any of them attaches or detaches a part.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KeepersChecker : MonoBehaviour
{
    [SerializeField] List<PartsKeeper> partsKeeperList = new List<PartsKeeper>();
    private MotionSwitcher motionSwitcher;
    private void Awake()
    {
        // If there is no MotionSwitcher on this object, the error is logged and later checks
        // change nothing.
        motionSwitcher = GetComponent<MotionSwitcher>();
        if (motionSwitcher == null)
        {
            Debug.LogError("MotionSwitcher not found!", this);
        }
    }
    private void OnEnable()
    {
        // These subscriptions mirror the removals in OnDisable, so disabling and re-enabling never
        // adds duplicate handlers.
        foreach (PartsKeeper keeper in partsKeeperList)
        {
            keeper.OnPartAttached += CheckKeepersStatus;
            keeper.OnPartDisattached += CheckKeepersStatus;
        }
    }

    private void CheckKeepersStatus()
    {
        // Runs only on a listed keeper's event, so an empty list never toggles dragging.
        if (partsKeeperList.All(keeper => keeper.IsFree))
        {
            if (motionSwitcher != null)
            {
                motionSwitcher.ToggleDragMotion(true);
            }
        }
        else
        {
            if (motionSwitcher != null)
            {
                motionSwitcher.ToggleDragMotion(false);
            }
        }
    }

    private void OnDisable()
    {
        foreach (PartsKeeper keeper in partsKeeperList)
        {
            keeper.OnPartAttached -= CheckKeepersStatus;
            keeper.OnPartDisattached -= CheckKeepersStatus;
        }
    }
}
