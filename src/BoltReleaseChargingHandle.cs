using FistVR;
using UnityEngine;

/// <summary>
/// Sends the charging handle forward when the bolt release unlocks a bolt that was held back, so a
/// reciprocating handle follows the bolt.
/// </summary>
public class BoltReleaseChargingHandle : MonoBehaviour
{

    public ClosedBoltWeapon Weapon;
    public ClosedBoltHandle Handle;
    private bool m_wasLocked;
    private float m_speedForward;

    public float LaunchSpeed = 5f;

    [Tooltip("If true, the handle stays at Rear until bolt release is pressed again. If false, it returns forward when pulled back manually.")]
    public bool HandleReturnsManually = false;

    private void Start()
    {
        if (Weapon == null || Handle == null)
        {
            Debug.LogWarning("[BoltReleaseChargingHandle] Weapon or Handle reference is missing.", this);
            enabled = false;
            return;
        }

        // Seeded from the current state so a bolt that starts unlocked does not count as a release
        // on the first frame.
        m_wasLocked = Weapon.Bolt.IsBoltLocked();
        m_speedForward = Handle.Speed_Forward;
    }

    private void Update()
    {
        bool isLocked = Weapon.Bolt.IsBoltLocked();

        // Trigger the launch on the frame bolt release is pressed
        if (m_wasLocked && !isLocked)
        {
            // Only launches a handle sitting fully at Rear; a handle mid-travel or already forward
            // keeps its own speed.
            if (Weapon.HasBoltReleaseButton && Handle.CurPos == ClosedBoltHandle.HandlePos.Rear)
            {
                Handle.Speed_Forward = LaunchSpeed;
            }
        }

        // Put the handle's own speed back once it has reached forward position
        if (Handle.CurPos == ClosedBoltHandle.HandlePos.Forward && Handle.Speed_Forward > 0f)
        {
            // Speed_Forward set by this script goes back to the handle's own value once the handle
            // is forward; for a handle of speed zero, the check below can tell an idle handle from
            // one already moving.
            Handle.Speed_Forward = m_speedForward;
        }

        // If the handle was left at the rear and released, send it forward again
        if (!HandleReturnsManually && !isLocked && !Handle.IsHeld && Handle.CurPos == ClosedBoltHandle.HandlePos.Rear && Handle.Speed_Forward == 0f)
        {
            // A Speed_Forward of zero marks a handle left at Rear that nothing is driving, so it
            // is sent forward unless HandleReturnsManually is set.
            Handle.Speed_Forward = LaunchSpeed;
        }

        m_wasLocked = isLocked;
    }
}
