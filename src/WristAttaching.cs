/*
 * Lets a grabbed object be strapped to the wrist of the hand not holding it and taken off again.
 * While the object is held, FixedUpdate sets LeftOn or RightOn from its distance to the other
 * hand's palm. When it is released, FixedUpdate returns it to loose physics or leaves it flagged.
 * While a flag is set and the object is not held, Update pins it to that hand each frame, moves
 * the watch mesh to that side's pose and turns physics off. Grabbing grabInterface moves the hand
 * onto mainObj. An optional quickbelt slot is watched so its departing object is unparented.
 */
using UnityEngine;
using FistVR;

public class WristAttaching : MonoBehaviour
{
    public FVRPhysicalObject mainObj;
    public FVRInteractiveObject grabInterface;
    public GameObject phys;
    public Collider mainCol;
    public Rigidbody mainRig;
    public GameObject posLeft;
    public GameObject posRight;
    public GameObject WatchGeo;
    public GameObject posMiddle;

    [Header("QB Slot (optional)")]
    public FVRQuickBeltSlot watchQBSlot;                 // assign your FVRQuickBeltSlot
    /// <summary>
    /// Holds the last object seen in watchQBSlot. It is kept after the slot empties so that object
    /// can be unparented once.
    /// </summary>
    private FVRPhysicalObject _trackedSlotObject = null;

    /// <summary>
    /// FixedUpdate never sets both flags. LeftOn means worn on Hands[0], RightOn on Hands[1], and
    /// both false means loose.
    /// </summary>
    public bool LeftOn = false;
    public bool RightOn = false;

    [Header("Gizmo (visual debugging)")]
    public bool ShowGizmos = true;
    public float GizmoSphereSize = 0.01f;     // radius of sphere marking hand / forward
    public Color GizmoLeftColor = Color.cyan;
    public Color GizmoRightColor = Color.yellow;
    public Color GizmoMiddleColor = Color.green;
    public Color GizmoWatchColor = Color.magenta;

    [Header("Hand Position Debug")]
    public HandPositionMode HandPosMode = HandPositionMode.PalmTransform;
    public bool ShowHandPosLabels = true;

    [Header("Hand Orientation Debug")]
    public bool ShowHandOrientation = true;
    public float OrientationRayLength = 0.05f;
    public Color OrientationColor = Color.white;
    public float OrientationTipSizeMultiplier = 1.5f;

    /// <summary>
    /// Only GetHandPositionSafe reads this, for gizmo drawing.
    /// </summary>
    public enum HandPositionMode
    {
        PalmTransform,
        InputPos,
        WholeRig
    }

    void FixedUpdate()
    {
        // -------------------------
        // QB SLOT TRACKING
        // -------------------------
        if (watchQBSlot != null)
        {
            if (watchQBSlot.CurObject != null)
            {
                _trackedSlotObject = watchQBSlot.CurObject;
            }
            else if (_trackedSlotObject != null)
            {
                // The object is detached only if it is still beneath this transform, and it keeps
                // its world pose.
                if (_trackedSlotObject.transform.IsChildOf(this.transform))
                    _trackedSlotObject.transform.SetParent(null, true);

                _trackedSlotObject = null;
            }
        }

        // -------------------------
        // HAND-ON-WRIST DETECTION
        // -------------------------
        if (mainObj.m_isHeld)
        {
            // Unparenting lets the held object move with the hand alone.
            if (mainObj.transform.parent != null)
                mainObj.transform.SetParent(null, true);

            // The check uses the palm of the hand not holding the object. Held in Hands[0] with
            // Hands[1]'s palm 0.08 units away gives RightOn, while 0.12 units away clears both. If
            // m_hand is neither hand, the flags keep their values.
            float posLeftDist  = Vector3.Distance(mainObj.gameObject.transform.position, FistVR.GM.CurrentMovementManager.Hands[0].PalmTransform.position);
            float posRightDist = Vector3.Distance(mainObj.gameObject.transform.position, FistVR.GM.CurrentMovementManager.Hands[1].PalmTransform.position);

            if (mainObj.m_hand == FistVR.GM.CurrentMovementManager.Hands[0])
            {
                if (posRightDist < 0.1f) { LeftOn = false; RightOn = true; }
                else if (posRightDist >= 0.1f) { LeftOn = false; RightOn = false; }
            }

            if (mainObj.m_hand == FistVR.GM.CurrentMovementManager.Hands[1])
            {
                if (posLeftDist < 0.1f) { LeftOn = true; RightOn = false; }
                else if (posLeftDist >= 0.1f) { LeftOn = false; RightOn = false; }
            }
        }
        else
        {
            // Released with no flag set, the object becomes a loose physics object with the watch
            // mesh at the middle pose. Released near the other palm, it keeps its flag and Update
            // attaches it.
            if (!RightOn && !LeftOn)
            {
                WatchGeo.transform.localPosition = posMiddle.transform.localPosition;
                WatchGeo.transform.localRotation = posMiddle.transform.localRotation;
                mainRig.isKinematic = false;
                mainCol.enabled = true;
                phys.SetActive(true);
            }

            // The hand is read before the break, then moved onto mainObj. The flags are
            // re-evaluated by the held branch on the next FixedUpdate.
            if (grabInterface.m_isHeld)
            {
                WatchGeo.transform.localPosition = posMiddle.transform.localPosition;
                WatchGeo.transform.localRotation = posMiddle.transform.localRotation;
                mainRig.isKinematic = false;
                mainCol.enabled = true;
                FVRViveHand hand = grabInterface.m_hand;
                grabInterface.ForceBreakInteraction();
                mainObj.BeginInteraction(hand);
                hand.ForceSetInteractable(mainObj);
                phys.SetActive(true);
                grabInterface.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// This runs every frame so the worn object follows the hand's whole transform, not the palm.
    /// It also keeps physics and the collider off and exposes grabInterface as the way to take it
    /// off.
    /// </summary>
    void Update()
    {
        if (LeftOn && !RightOn && !mainObj.m_isHeld)
        {
            mainObj.gameObject.transform.position = FistVR.GM.CurrentMovementManager.Hands[0].gameObject.transform.position;
            mainObj.gameObject.transform.rotation = FistVR.GM.CurrentMovementManager.Hands[0].gameObject.transform.rotation;
            WatchGeo.transform.localPosition = posLeft.transform.localPosition;
            WatchGeo.transform.localRotation = posLeft.transform.localRotation;
            mainRig.isKinematic = true;
            mainCol.enabled = false;
            phys.SetActive(false);
            grabInterface.gameObject.SetActive(true);
        }
        if (RightOn && !LeftOn && !mainObj.m_isHeld)
        {
            mainObj.gameObject.transform.position = FistVR.GM.CurrentMovementManager.Hands[1].gameObject.transform.position;
            mainObj.gameObject.transform.rotation = FistVR.GM.CurrentMovementManager.Hands[1].gameObject.transform.rotation;
            WatchGeo.transform.localPosition = posRight.transform.localPosition;
            WatchGeo.transform.localRotation = posRight.transform.localRotation;
            mainRig.isKinematic = true;
            mainCol.enabled = false;
            phys.SetActive(false);
            grabInterface.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns Vector3.zero if the manager, the hands array, the index or the hand is missing. A
    /// null transform falls back to the palm, then to Input.Pos.
    /// </summary>
    Vector3 GetHandPositionSafe(int handIndex)
    {
        var manager = FistVR.GM.CurrentMovementManager;
        if (manager == null) return Vector3.zero;
        var hands = manager.Hands;
        if (hands == null || handIndex < 0 || handIndex >= hands.Length) return Vector3.zero;
        var h = hands[handIndex];
        if (h == null) return Vector3.zero;
        switch (HandPosMode)
        {
            case HandPositionMode.PalmTransform:
                return (h.PalmTransform != null) ? h.PalmTransform.position : h.Input.Pos;
            case HandPositionMode.InputPos:
                return h.Input.Pos;
            case HandPositionMode.WholeRig:
                return (h.WholeRig != null) ? h.WholeRig.position : (h.PalmTransform != null ? h.PalmTransform.position : h.Input.Pos);
            default:
                return (h.PalmTransform != null) ? h.PalmTransform.position : h.Input.Pos;
        }
    }

    /// <summary>
    /// The pose markers are drawn in edit mode too. Hand spheres (blue for Hands[0], red for
    /// Hands[1]) and the held-object line are drawn only while playing.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!ShowGizmos) return;
        if (posLeft != null) { Gizmos.color = GizmoLeftColor; Gizmos.DrawSphere(posLeft.transform.position, GizmoSphereSize); }
        if (posRight != null) { Gizmos.color = GizmoRightColor; Gizmos.DrawSphere(posRight.transform.position, GizmoSphereSize); }
        if (posMiddle != null) { Gizmos.color = GizmoMiddleColor; Gizmos.DrawSphere(posMiddle.transform.position, GizmoSphereSize); }
        if (WatchGeo != null) { Gizmos.color = GizmoWatchColor; Gizmos.DrawWireSphere(WatchGeo.transform.position, GizmoSphereSize * 1.5f); }
        // These lines link this transform to each pose, using the pose color blended 60% toward
        // white.
        if (posLeft != null) { Gizmos.color = Color.Lerp(GizmoLeftColor, Color.white, 0.6f); Gizmos.DrawLine(this.transform.position, posLeft.transform.position); }
        if (posRight != null) { Gizmos.color = Color.Lerp(GizmoRightColor, Color.white, 0.6f); Gizmos.DrawLine(this.transform.position, posRight.transform.position); }
        if (posMiddle != null) { Gizmos.color = Color.Lerp(GizmoMiddleColor, Color.white, 0.6f); Gizmos.DrawLine(this.transform.position, posMiddle.transform.position); }
        if (Application.isPlaying)
        {
            var manager = FistVR.GM.CurrentMovementManager;
            var hands = (manager != null) ? manager.Hands : null;
            if (hands != null && hands.Length >= 2)
            {
                Gizmos.color = Color.blue;
                Vector3 h0 = GetHandPositionSafe(0);
                Gizmos.DrawSphere(h0, GizmoSphereSize * 0.8f);
                Gizmos.color = Color.red;
                Vector3 h1 = GetHandPositionSafe(1);
                Gizmos.DrawSphere(h1, GizmoSphereSize * 0.8f);
            }
            if (mainObj != null && mainObj.m_isHeld)
            {
                Gizmos.color = Color.white;
                Gizmos.DrawLine(mainObj.transform.position, this.transform.position);
            }
        }
    }
}
