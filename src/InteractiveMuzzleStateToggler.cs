/*
 * An interactable that toggles a firearm between its original default muzzle state and damping and
 * a target pair. It also animates a moving part between off and on poses. Awake finds the firearm
 * among the parents if it is unset, saves its defaults and snaps the part to the off pose. Each
 * simple interaction flips the state, writes the matching pair into the weapon's defaults, plays
 * the matching sound and calls UpdateCurrentMuzzle. FVRUpdate then eases a 0 to 1 blend toward the
 * new target.
 */
using UnityEngine;
using FistVR;

public class InteractiveMuzzleStateToggler : FVRInteractiveObject
{
    [Header("Weapon Setup")]
    [Tooltip("The firearm to modify. If left empty, it will search the parent objects.")]
    public FVRFireArm Weapon;

    [Tooltip("The muzzle state to switch to when activated.")]
    public FVRFireArm.MuzzleState TargetMuzzleState = FVRFireArm.MuzzleState.Suppressed;

    [Tooltip("The accuracy/recoil damping class to apply when activated.")]
    public FVRFireArmMechanicalAccuracyClass TargetMuzzleDamping;

    [Header("Transform Movement")]
    [Tooltip("The 3D model/object that slides or rotates (e.g., the snap-on suppressor).")]
    public Transform MovingObject;

    [Tooltip("Local position of the moving object when the state is OFF.")]
    public Vector3 OffLocalPosition;

    [Tooltip("Local position of the moving object when the state is ON.")]
    public Vector3 OnLocalPosition;

    [Tooltip("Local Euler angles of the moving object when the state is OFF.")]
    public Vector3 OffLocalRotation;

    [Tooltip("Local Euler angles of the moving object when the state is ON.")]
    public Vector3 OnLocalRotation;

    [Tooltip("How fast the transition animation occurs.")]
    public float TransitionSpeed = 4f;

    [Header("Audio")]
    [Tooltip("Audio played when transitioning to the Target Muzzle State (ON).")]
    public AudioEvent AudEvent_On;

    [Tooltip("Audio played when returning to the original Muzzle State (OFF).")]
    public AudioEvent AudEvent_Off;

    /// <summary>
    /// Captured once in Awake. Toggling off writes these back over whatever the defaults have
    /// become since.
    /// </summary>
    private FVRFireArm.MuzzleState m_originalMuzzleState;
    private FVRFireArmMechanicalAccuracyClass m_originalMuzzleDamping;

    private bool m_isOn = false;
    /// <summary>
    /// Current blend, 0 meaning the off pose and 1 meaning the on pose. It moves toward m_tarLerp.
    /// </summary>
    private float m_curLerp = 0f;
    private float m_tarLerp = 0f;

    public override void Awake()
    {
        base.Awake();

        // Auto-resolve the firearm if missing
        if (Weapon == null)
        {
            // Also checks this object itself before its parents.
            Weapon = GetComponentInParent<FVRFireArm>();
        }

        if (Weapon != null)
        {
            // Cache the original state and damping factors
            m_originalMuzzleState = Weapon.DefaultMuzzleState;
            m_originalMuzzleDamping = Weapon.DefaultMuzzleDamping;
        }

        // Snap to initial local offset positions
        if (MovingObject != null)
        {
            MovingObject.localPosition = OffLocalPosition;
            MovingObject.localEulerAngles = OffLocalRotation;
        }
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        ToggleState();
    }

    private void ToggleState()
    {
        // Without a weapon, nothing toggles and the moving part stays in its off pose.
        if (Weapon == null) return;

        m_isOn = !m_isOn;
        m_tarLerp = m_isOn ? 1f : 0f;

        // Apply changes directly to the weapon's base desired muzzle effects
        if (m_isOn)
        {
            Weapon.DefaultMuzzleState = TargetMuzzleState;
            Weapon.DefaultMuzzleDamping = TargetMuzzleDamping;

            if (AudEvent_On != null)
            {
                Weapon.PlayAudioAsHandling(AudEvent_On, transform.position);
            }
        }
        else
        {
            Weapon.DefaultMuzzleState = m_originalMuzzleState;
            Weapon.DefaultMuzzleDamping = m_originalMuzzleDamping;

            if (AudEvent_Off != null)
            {
                Weapon.PlayAudioAsHandling(AudEvent_Off, transform.position);
            }
        }

        // Force the firearm to recalculate its active muzzle velocity and damping profile immediately
        Weapon.UpdateCurrentMuzzle();
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Stops updating once the blend is within 0.001 of its target. MoveTowards never
        // overshoots, so it settles exactly.
        if (MovingObject != null && Mathf.Abs(m_tarLerp - m_curLerp) > 0.001f)
        {
            // Linear pace: at TransitionSpeed 4, a full off-to-on move takes 0.25 seconds.
            m_curLerp = Mathf.MoveTowards(m_curLerp, m_tarLerp, Time.deltaTime * TransitionSpeed);
            MovingObject.localPosition = Vector3.Lerp(OffLocalPosition, OnLocalPosition, m_curLerp);
            // Slerp between quaternions takes the shortest rotation, unlike blending Euler values
            // directly.
            MovingObject.localRotation = Quaternion.Slerp(Quaternion.Euler(OffLocalRotation), Quaternion.Euler(OnLocalRotation), m_curLerp);
        }
    }
}
