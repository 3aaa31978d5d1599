/*
 * Turns a grab handle on a handgun slide toward the side the hand pulls from. A trigger collider
 * remembers which hand is touching the handle. Each Update checks whether the slide is held by
 * that same hand. If it is, a grabbing flag latches until the slide is released. While grabbing,
 * RotatingPart turns toward the left or right angles depending on which side of the handle the
 * palm is. Otherwise it returns to neutral. Nothing runs if no slide can be resolved in Awake.
 */
using UnityEngine;
using FistVR;

/// <summary>
/// Attach this script to the physical movable handle object.
/// </summary>
public class PistolSlideChargingHandle : MonoBehaviour
{
    [Header("Handgun References")]
    public Handgun Handgun;

    [Header("Grab Trigger")]
    [Tooltip("The collider representing the grab area. If left empty, it will search this GameObject.")]
    public Collider GrabCollider;

    public Transform RotatingPart;
    public Vector3 RotatingPartNeutralEulers;
    public Vector3 RotatingPartLeftEulers;
    public Vector3 RotatingPartRightEulers;

    private HandgunSlide m_slide;
    private Vector3 m_currentRotEulers;
    private FVRViveHand m_touchingHand;
    /// <summary>
    /// Latched true once the slide is held by the hand touching this handle. It is cleared only
    /// when the slide is released.
    /// </summary>
    private bool m_isGrabbingHandle = false;

    [Header("Rotating Handle Settings")]
    public bool HasRotatingPart = true;
    public float RotationSpeed = 10f;

    private void Awake()
    {
        // Auto-resolve the parent handgun
        if (Handgun == null)
        {
            // This search includes this object before its parents.
            Handgun = GetComponentInParent<Handgun>();
        }

        if (Handgun != null)
        {
            m_slide = Handgun.Slide;
        }

        if (m_slide == null)
        {
            Debug.LogError("PistolSlideChargingHandle: No Handgun Slide could be resolved!");
            // Returns before the collider setup and initial rotation, and Update then does
            // nothing.
            return;
        }

        // Resolve and configure trigger
        if (GrabCollider == null)
        {
            GrabCollider = GetComponent<Collider>();
        }

        if (GrabCollider != null)
        {
            // Made a trigger so the hand produces enter and exit events instead of colliding with
            // the handle.
            GrabCollider.isTrigger = true;
        }
        else
        {
            Debug.LogWarning("PistolSlideChargingHandle: No GrabCollider assigned or found on this GameObject!");
        }

        // Set initial rotation
        if (RotatingPart != null)
        {
            m_currentRotEulers = RotatingPartNeutralEulers;
            RotatingPart.localEulerAngles = m_currentRotEulers;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        FVRViveHand hand = other.GetComponent<FVRViveHand>();
        if (hand != null)
        {
            // The most recent hand to enter replaces any earlier one.
            m_touchingHand = hand;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        FVRViveHand hand = other.GetComponent<FVRViveHand>();
        // Only clears if the hand leaving is the one recorded, so a second hand passing through
        // doesn't erase the first.
        if (hand != null && hand == m_touchingHand)
        {
            m_touchingHand = null;
        }
    }

    private void Update()
    {
        if (m_slide == null) return;

        UpdateGrabbingState();
        UpdateHandleRotation();
    }

    private void UpdateGrabbingState()
    {
        if (m_slide.IsHeld && m_slide.m_hand != null)
        {
            // Once latched, the hand may leave the trigger volume without ending the grab.
            if (m_isGrabbingHandle)
            {
                return; 
            }

            if (m_slide.m_hand == m_touchingHand)
            {
                m_isGrabbingHandle = true; 
            }
        }
        else
        {
            m_isGrabbingHandle = false;
        }
    }

    private void UpdateHandleRotation()
    {
        if (!HasRotatingPart || RotatingPart == null) return;

        if (m_isGrabbingHandle && m_slide.m_hand != null)
        {
            // Determine which side the hand is holding
            Vector3 dirToHand = (transform.position - m_slide.m_hand.PalmTransform.position).normalized;
            Vector3 targetRot;

            // A positive dot means the handle lies on the palm's right, so the palm is on the
            // handle's left. That case picks the left angles.
            if (Vector3.Dot(dirToHand, transform.right) > 0f)
            {
                targetRot = RotatingPartLeftEulers;
            }
            else
            {
                targetRot = RotatingPartRightEulers;
            }

            // Smooth interpolation to target
            m_currentRotEulers = Vector3.MoveTowards(m_currentRotEulers, targetRot, Time.deltaTime * RotationSpeed * 100f);
        }
        else
        {
            // Return to neutral
            m_currentRotEulers = Vector3.MoveTowards(m_currentRotEulers, RotatingPartNeutralEulers, Time.deltaTime * RotationSpeed * 100f);
        }

        // Written every frame, including while at rest in neutral.
        RotatingPart.localEulerAngles = m_currentRotEulers;
    }
}
