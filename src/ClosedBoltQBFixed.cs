/*
 * Lets the hand on a closed-bolt weapon pass itself to the bolt on a button or touchpad gesture,
 * then hand itself back to the weapon once the bolt has moved off forward and returned. Update
 * runs a two-phase state machine chosen by _isQuickboltingActive. Phase one reads input while the
 * bolt is forward and the weapon is braced by a held alt grip or the shoulder. Phase two watches
 * the bolt until the cycle is done. LateUpdate reads the same fields after Update each frame to
 * hold the weapon's rotation during the swap and ease it out over a short cooldown. If no hand is
 * on either part, all state is reset.
 */
using UnityEngine;
using FistVR;

public class ClosedBoltQBFixed : MonoBehaviour
{
    [Tooltip("The closed-bolt firearm component to apply quickbolting to.")]
    public ClosedBoltWeapon ClosedBoltWeapon;

    [Header("Straight Pull Settings")]
    [Tooltip("If enabled, quickbolting is restricted strictly to non-reciprocating manual actions.")]
    public bool QuickboltOnlyOnStraightPull = false;

    [Header("Stabilization Settings")]
    [Tooltip("Maintains weapon alignment while the hand is cycling the bolt.")]
    public bool StabilizeGunWhileQuickbolting = true;
    [Tooltip("Time in seconds that stabilization remains active after quickbolting completes.")]
    public float PostQuickboltStabilizeTime = 0.25f;

    /// <summary>
    /// PullBackThreshold is compared with the gun hand's VelLinearLocal.z, and the z value must
    /// fall below it. With the default -0.15, a z of -0.2 qualifies and -0.1 does not.
    /// </summary>
    [Header("Quickbolt Hold Settings")]
    [Tooltip("Optional downward local velocity threshold used when pulling the hand backward.")]
    public float PullBackThreshold = -0.15f;

    /// <summary>
    /// Set from the hand-off to the bolt until the hand goes back to the weapon or the bolt is
    /// dropped. It picks the phase in Update and tells LateUpdate to pin the rotation.
    /// </summary>
    private bool _isQuickboltingActive = false;
    /// <summary>
    /// Latched when the bolt leaves Forward in phase two. Without it, the bolt's starting Forward
    /// position would end the swap on the first frame.
    /// </summary>
    private bool _hasBoltBeenOpened = false;

    private bool _hasAltGripReference = false;
    /// <summary>
    /// Holds the weapon's rotation relative to the alt-grip hand, captured at trigger time.
    /// LateUpdate multiplies it back onto that hand's current rotation so the weapon follows the
    /// supporting hand.
    /// </summary>
    private Quaternion _altGripToGunRotation = Quaternion.identity;
    /// <summary>
    /// Fallback target rotation when there is no alt-grip reference. LateUpdate keeps it updated to
    /// the rotation it last applied.
    /// </summary>
    private Quaternion _lastStableRotation = Quaternion.identity;

    /// <summary>
    /// Seconds of post-swap easing left. It is set when the swap completes and counted down in
    /// Update.
    /// </summary>
    private float _cooldownTimer = 0f;

    public void Update()
    {
        if (ClosedBoltWeapon == null || ClosedBoltWeapon.Bolt == null)
        {
            return;
        }

        // Restrict execution if configured on straight pull-only actions
        if (QuickboltOnlyOnStraightPull && ClosedBoltWeapon.ReciprocatesOnShot)
        {
            return;
        }

        // The same physical hand moves between these two roles. During a swap it leaves
        // ClosedBoltWeapon.m_hand and appears as Bolt.m_hand.
        FVRViveHand gunHand = ClosedBoltWeapon.m_hand;
        FVRViveHand boltHand = ClosedBoltWeapon.Bolt.m_hand;

        // Abort safety if both hands lose interaction
        if (gunHand == null && boltHand == null)
        {
            // Clearing the cooldown as well as the flags makes LateUpdate stop touching the
            // rotation.
            _isQuickboltingActive = false;
            _hasBoltBeenOpened = false;
            _hasAltGripReference = false;
            _cooldownTimer = 0f;
            return;
        }

        // Count down the stabilization cooldown if active
        if (_cooldownTimer > 0f)
        {
            // The timer is clamped at zero so LateUpdate's <= 0 check ends the easing exactly.
            _cooldownTimer -= Time.deltaTime;
            if (_cooldownTimer < 0f)
            {
                _cooldownTimer = 0f;
            }
        }

        // Phase 1: Detect Quickbolt Input
        if (!_isQuickboltingActive)
        {
            // A swap can only start while a hand holds the weapon, IsAltHeld is false, and the
            // bolt sits at Forward.
            if (gunHand != null && !ClosedBoltWeapon.IsAltHeld && ClosedBoltWeapon.Bolt.CurPos == ClosedBolt.BoltPos.Forward)
            {
                // The hand check matters because that hand's Input is read below.
                bool isAltGrip = (ClosedBoltWeapon.AltGrip != null && 
                                  ClosedBoltWeapon.AltGrip.IsHeld && 
                                  ClosedBoltWeapon.AltGrip.m_hand != null);

                // Only execute trigger checks if shoulder stabilization or alt-grip conditions are met
                if (isAltGrip || ClosedBoltWeapon.IsShoulderStabilized())
                {
                    bool shouldTrigger = false;

                    // Streamlined mode has three routes. The first is a BY press on the alt-grip
                    // hand. The second is a BY press on the other hand while shoulder-stabilized.
                    // The third is BY held on the other hand while the gun hand's z velocity is
                    // below the threshold.
                    if (gunHand.IsInStreamlinedMode)
                    {
                        if (isAltGrip && ClosedBoltWeapon.AltGrip.m_hand.Input.BYButtonDown)
                        {
                            shouldTrigger = true;
                        }
                        else if (gunHand.OtherHand != null && ClosedBoltWeapon.IsShoulderStabilized() && gunHand.OtherHand.Input.BYButtonDown)
                        {
                            shouldTrigger = true;
                        }
                        else if (gunHand.OtherHand != null && gunHand.OtherHand.Input.BYButtonPressed && gunHand.Input.VelLinearLocal.z < PullBackThreshold)
                        {
                            shouldTrigger = true;
                        }
                    }
                    else
                    {
                        // Without streamlined mode, the touchpad route works only in quickbolting
                        // mode or with UseGunRigMode2.
                        if (GM.Options.QuickbeltOptions.BoltActionModeSetting == QuickbeltOptions.BoltActionMode.Quickbolting || 
                            GM.Options.ControlOptions.UseGunRigMode2)
                        {
                            Vector2 touchpadAxes = gunHand.Input.TouchpadAxes;
                            // The touchpad must be past a 0.1 dead zone and within 45 degrees of
                            // +x. For example, (0.5, 0.3) is about 31 degrees and counts, while
                            // (0.3, 0.5) is about 59 degrees and does not.
                            bool isBackward = touchpadAxes.magnitude > 0.1f && Vector2.Angle(touchpadAxes, Vector2.right) <= 45f;

                            // A fresh press in that direction triggers at once. A press that is
                            // merely held also needs the pull-back velocity.
                            if (gunHand.Input.TouchpadDown && isBackward)
                            {
                                shouldTrigger = true;
                            }
                            else if (gunHand.Input.TouchpadPressed)
                            {
                                if (isBackward && gunHand.Input.VelLinearLocal.z < PullBackThreshold)
                                {
                                    shouldTrigger = true;
                                }
                            }
                        }
                    }

                    if (shouldTrigger)
                    {
                        // Cache Alt Grip relative orientation state dynamically
                        if (isAltGrip)
                        {
                            _hasAltGripReference = true;
                            // Inverse(hand) * gun gives the gun's rotation in the hand's frame.
                            // Multiplying it by the hand rotation later restores the gun's
                            // rotation at this moment.
                            _altGripToGunRotation = Quaternion.Inverse(ClosedBoltWeapon.AltGrip.m_hand.transform.rotation) * ClosedBoltWeapon.transform.rotation;
                        }
                        else
                        {
                            _hasAltGripReference = false;
                        }

                        // Recording the current rotation gives LateUpdate a starting target even
                        // without an alt grip.
                        _lastStableRotation = ClosedBoltWeapon.transform.rotation;

                        // Perform hand swap hand-off
                        gunHand.Buzz(gunHand.Buzzer.Buzz_BeginInteraction);
                        gunHand.HandMadeGrabReleaseSound();

                        // The weapon is released from the hand before the bolt interaction begins
                        // and is forced onto it. This way the hand ends the frame holding only the
                        // bolt.
                        gunHand.EndInteractionIfHeld(ClosedBoltWeapon);
                        ClosedBoltWeapon.EndInteraction(gunHand);

                        ClosedBoltWeapon.Bolt.BeginInteraction(gunHand);
                        gunHand.ForceSetInteractable(ClosedBoltWeapon.Bolt);

                        // The latch and cooldown are reset so phase two starts clean, even if a
                        // previous cooldown was still running.
                        _isQuickboltingActive = true;
                        _hasBoltBeenOpened = false;
                        _cooldownTimer = 0f;
                    }
                }
            }
        }
        // Phase 2: Track Cycling and Complete the Action
        else
        {
            // If the bolt is let go mid-swap, the swap aborts with a full reset, and the hand is
            // not returned to the weapon.
            if (boltHand == null)
            {
                _isQuickboltingActive = false;
                _hasBoltBeenOpened = false;
                _hasAltGripReference = false;
                _cooldownTimer = 0f;
                return;
            }

            if (ClosedBoltWeapon.Bolt.CurPos != ClosedBolt.BoltPos.Forward)
            {
                _hasBoltBeenOpened = true;
            }

            // Completion needs the bolt to have been away from Forward and now be back at Forward.
            // This is the reverse of the hand-off above.
            if (_hasBoltBeenOpened && ClosedBoltWeapon.Bolt.CurPos == ClosedBolt.BoltPos.Forward)
            {
                // Swap back to gun control safely
                boltHand.Buzz(boltHand.Buzzer.Buzz_BeginInteraction);
                boltHand.HandMadeGrabReleaseSound();

                ClosedBoltWeapon.Bolt.EndInteraction(boltHand);

                ClosedBoltWeapon.BeginInteraction(boltHand);
                boltHand.ForceSetInteractable(ClosedBoltWeapon);

                // Satisfy the initial trigger squeeze safeguard so the gun does not fire
                if (!boltHand.Input.TriggerPressed)
                {
                    // If the trigger is held, the flag is left unchanged.
                    ClosedBoltWeapon.m_hasTriggeredUpSinceBegin = true;
                }

                _isQuickboltingActive = false;
                _hasBoltBeenOpened = false;
                // Starts the easing window that LateUpdate uses.
                _cooldownTimer = PostQuickboltStabilizeTime;
            }
        }
    }

    public void LateUpdate()
    {
        if (!StabilizeGunWhileQuickbolting || ClosedBoltWeapon == null)
        {
            return;
        }

        // There is nothing to stabilize outside a swap or its cooldown.
        if (!_isQuickboltingActive && _cooldownTimer <= 0f)
        {
            return;
        }

        // Abort if the weapon uses physics-reactive rigidbodies
        if (ClosedBoltWeapon.RootRigidbody != null && !ClosedBoltWeapon.RootRigidbody.isKinematic)
        {
            return;
        }

        Quaternion targetRotation;

        // With an alt-grip reference and a hand still on the grip, the target follows that hand.
        // Otherwise the stored rotation is used.
        if (_hasAltGripReference && ClosedBoltWeapon.AltGrip != null && ClosedBoltWeapon.AltGrip.m_hand != null)
        {
            targetRotation = ClosedBoltWeapon.AltGrip.m_hand.transform.rotation * _altGripToGunRotation;
        }
        else
        {
            targetRotation = _lastStableRotation;
        }

        if (_isQuickboltingActive)
        {
            // During the swap the rotation is pinned outright. It is also saved so the fallback
            // tracks whatever was last applied.
            ClosedBoltWeapon.transform.rotation = targetRotation;
            _lastStableRotation = targetRotation;
        }
        else if (_cooldownTimer > 0f && PostQuickboltStabilizeTime > 0f)
        {
            // t rises from 0 to 1 as the cooldown drains, and the result slerps from the target
            // toward the weapon's own rotation. For example, with a 0.25 s window and 0.1875 s
            // left, t = 0.25 and SmoothStep gives 0.156, so the rotation is about 16% of the way
            // from target to current. The PostQuickboltStabilizeTime > 0 check avoids dividing by
            // zero.
            float t = 1f - Mathf.Clamp01(_cooldownTimer / PostQuickboltStabilizeTime);
            float smoothedT = Mathf.SmoothStep(0f, 1f, t);
            ClosedBoltWeapon.transform.rotation = Quaternion.Slerp(targetRotation, ClosedBoltWeapon.transform.rotation, smoothedT);
            // The eased rotation is stored so the next frame's fallback starts from it.
            _lastStableRotation = ClosedBoltWeapon.transform.rotation;
        }
    }
}
