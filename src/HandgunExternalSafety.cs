using FistVR;
using UnityEngine;

/// <summary>
/// A separate grab point that flips the handgun's own safety and moves the switch mesh to match.
/// </summary>
public class HandgunExternalSafety : FVRInteractiveObject
{
    [Header("Weapon & Transform Settings")]
    public Handgun Weapon;
    public Transform SafetySwitch;

    [Header("Animation Settings")]
    public FVRPhysicalObject.Axis Axis;
    public FVRPhysicalObject.InterpStyle InterpStyle;

    [Header("Positions (Rotation or Translation values)")]
    public float SafetyOnPosition;
    public float SafetyOffPosition;

    public override void Awake()
    {
        base.Awake();
        // Places the switch on load, so the mesh matches the weapon's safety state from the first
        // frame.
        UpdateSwitchVisual();
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        ToggleSafetyState();
    }

    private void ToggleSafetyState()
    {
        if (Weapon != null)
        {
            // Triggers the player's physical transition state
            Weapon.ToggleSafety();

            // Force visual sync
            UpdateSwitchVisual();
        }
    }

    private void UpdateSwitchVisual()
    {
        if (Weapon == null || SafetySwitch == null) return;

        // Query the weapon's actual state model and position the visual mesh
        // immediately to its matching terminal position.
        float targetPosition = Weapon.IsSafetyEngaged ? SafetyOnPosition : SafetyOffPosition;
        Weapon.SetAnimatedComponent(SafetySwitch, targetPosition, InterpStyle, Axis);
    }
}
