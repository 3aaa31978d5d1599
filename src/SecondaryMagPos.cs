/*
 * Moves a firearm's magazine mount and eject points onto override transforms while a loaded
 * magazine's type matches the trigger well's type, or the firearm's type when the well has no
 * override. It puts the points back when that stops being true. Update debounces the firearm's
 * Magazine reference and acts only once it has stayed the same for kStableFramesRequired frames;
 * it then decides whether the override is on. LateUpdate copies the override's world pose onto the
 * firearm's points every frame. Start records the points' original local poses, and
 * RestoreDefaults writes them back when the override ends or the component is disabled or
 * destroyed.
 */
using FistVR;
using UnityEngine;

public class SecondaryMagPos : MonoBehaviour
{
    [Header("References")]
    public FVRFireArm FireArm;
    public FVRFireArmReloadTriggerWell TriggerWell;

    [Header("Mount Override")]
    public Transform MountPos;
    public Transform EjectPos;

    private Transform m_defaultMountPos;
    private Transform m_defaultEjectPos;

    private Vector3 m_defaultMountLocalPos;
    private Quaternion m_defaultMountLocalRot;
    private Vector3 m_defaultEjectLocalPos;
    private Quaternion m_defaultEjectLocalRot;

    private FVRFireArmMagazine m_pendingMag;
    private int m_pendingStableFrames;
    /// <summary>
    /// With a value of 2, a newly seen magazine starts at count 0 on its first frame, and the
    /// decision runs on its third frame, when the count reaches 2.
    /// </summary>
    private const int kStableFramesRequired = 2;

    private FVRFireArmMagazine m_appliedMag;

    private bool m_initialized = false;
    private bool m_overrideActive = false;

    private void Start()
    {
        if (FireArm == null || TriggerWell == null)
        {
            enabled = false;
            return;
        }

        if (MountPos == null)
        {
            enabled = false;
            return;
        }

        m_defaultMountPos = FireArm.MagazineMountPos;
        m_defaultEjectPos = FireArm.MagazineEjectPos;

        if (m_defaultMountPos == null)
        {
            enabled = false;
            return;
        }

        // Local poses are saved, so restoring puts the points back relative to their parent even
        // if the firearm has moved since.
        m_defaultMountLocalPos = m_defaultMountPos.localPosition;
        m_defaultMountLocalRot = m_defaultMountPos.localRotation;

        if (m_defaultEjectPos != null)
        {
            m_defaultEjectLocalPos = m_defaultEjectPos.localPosition;
            m_defaultEjectLocalRot = m_defaultEjectPos.localRotation;
        }

        m_initialized = true;

        m_pendingMag = null;
        m_pendingStableFrames = 0;
        m_appliedMag = null;
    }

    private void Update()
    {
        if (!m_initialized) return;

        FVRFireArmMagazine currentMag = FireArm.Magazine;

        if (currentMag == m_pendingMag)
        {
            // The counter stops at the limit, so it stays bounded during a long stable period.
            if (m_pendingStableFrames < kStableFramesRequired)
                m_pendingStableFrames++;
        }
        else
        {
            m_pendingMag = currentMag;
            m_pendingStableFrames = 0;
        }

        if (m_pendingStableFrames < kStableFramesRequired) return;

        // Once a magazine is applied, nothing changes until the reference changes and settles
        // again.
        if (m_pendingMag == m_appliedMag) return;

        FireArmMagazineType typeToMatch = TriggerWell.UsesTypeOverride
            ? TriggerWell.TypeOverride
            : FireArm.MagazineType;

        // A removed magazine (null) or one of another type ends the override.
        if (m_pendingMag != null && m_pendingMag.MagazineType == typeToMatch)
        {
            m_overrideActive = true;
            m_appliedMag = m_pendingMag;
        }
        else
        {
            // Defaults are restored only when the override was on, so the firearm's points are
            // left alone otherwise.
            if (m_overrideActive)
            {
                m_overrideActive = false;
                RestoreDefaults();
            }
            m_appliedMag = null;
        }
    }

    private void LateUpdate()
    {
        if (!m_initialized || !m_overrideActive) return;

        // Move the firearm's mount and eject points onto the override points
        // while a matching magazine is loaded.
        m_defaultMountPos.position = MountPos.position;
        m_defaultMountPos.rotation = MountPos.rotation;
        // The eject point moves only when both the firearm's eject point and the override exist.
        if (m_defaultEjectPos != null && EjectPos != null)
        {
            m_defaultEjectPos.position = EjectPos.position;
            m_defaultEjectPos.rotation = EjectPos.rotation;
        }
    }

    private void RestoreDefaults()
    {
        m_defaultMountPos.localPosition = m_defaultMountLocalPos;
        m_defaultMountPos.localRotation = m_defaultMountLocalRot;

        if (m_defaultEjectPos != null)
        {
            m_defaultEjectPos.localPosition = m_defaultEjectLocalPos;
            m_defaultEjectPos.localRotation = m_defaultEjectLocalRot;
        }
    }

    private void OnDisable()
    {
        // Both OnDisable and OnDestroy restore, so a disable followed by a destroy writes the same
        // saved values twice.
        if (m_initialized) RestoreDefaults();
    }

    private void OnDestroy()
    {
        if (m_initialized) RestoreDefaults();
    }
}
