// Stand-in for the game's own types (namespace FistVR): interactive and physical objects, hands and the
// game manager. Not the game: each member does the plain thing its name says, so the scripts can run.
using UnityEngine;

namespace FistVR
{
    public class FVRInteractiveObject : MonoBehaviour
    {
        public FVRViveHand m_hand;
        public bool m_isHeld;
        public bool m_hasTriggeredUpSinceBegin;

        public bool IsHeld => m_isHeld;

        public virtual void Awake()
        {
        }

        /// <summary>
        /// Here Update drives FVRUpdate and, while held, UpdateInteraction every frame; in the game
        /// these are called by the game's own managers and by the holding hand rather than by
        /// Unity's Update.
        /// </summary>
        private void Update()
        {
            FVRUpdate();
            if (m_isHeld) UpdateInteraction(m_hand);
        }

        public virtual void FVRUpdate()
        {
        }

        public virtual void UpdateInteraction(FVRViveHand hand)
        {
            if (!hand.Input.TriggerPressed) m_hasTriggeredUpSinceBegin = true;
        }

        public virtual void SimpleInteraction(FVRViveHand hand)
        {
        }

        public virtual void BeginInteraction(FVRViveHand hand)
        {
            m_hand = hand;
            m_isHeld = true;
            m_hasTriggeredUpSinceBegin = false;
        }

        public virtual void EndInteraction(FVRViveHand hand)
        {
            m_hand = null;
            m_isHeld = false;
        }

        public virtual void ForceBreakInteraction()
        {
            if (m_hand == null) return;
            m_hand.EndInteractionIfHeld(this);
            EndInteraction(m_hand);
        }

        /// <summary>The point of segment a-b nearest p.</summary>
        public Vector3 GetClosestValidPoint(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSqr = Vector3.Dot(ab, ab);
            return lengthSqr > 0f ? a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSqr) : a;
        }
    }

    public class FVRAlternateGrip : FVRInteractiveObject
    {
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum InterpStyle { Translate, Rotation }

        public enum Axis { X, Y, Z }

        public Rigidbody RootRigidbody;
        public FVRAlternateGrip AltGrip;
        public bool IsAltHeld;

        /// <summary>Set by the host as the player braces the object.</summary>
        public bool m_isShoulderStabilized, m_isTwoHandStabilized;

        public override void Awake()
        {
            base.Awake();
            RootRigidbody = GetComponent<Rigidbody>();
        }

        public bool IsShoulderStabilized() => m_isShoulderStabilized;
        public bool IsTwoHandStabilized() => m_isTwoHandStabilized;

        /// <summary>Translate sets that axis of the local position, Rotation that axis of the local euler angles.</summary>
        public void SetAnimatedComponent(Transform t, float val, InterpStyle interp, Axis axis)
        {
            Vector3 v = interp == InterpStyle.Translate ? t.localPosition : t.localEulerAngles;
            if (axis == Axis.X) v.x = val;
            else if (axis == Axis.Y) v.y = val;
            else v.z = val;
            SetAnimatedComponent(t, v, interp);
        }

        public void SetAnimatedComponent(Transform t, Vector3 val, InterpStyle interp)
        {
            if (interp == InterpStyle.Translate) t.localPosition = val;
            else t.localEulerAngles = val;
        }
    }

    public class FVRHapticBuzzProfile
    {
    }

    public class FVRViveHand : MonoBehaviour
    {
        /// <summary>The controller's state this frame, set by the host.</summary>
        public class HandInput
        {
            public Vector3 Pos;
            public Vector3 VelLinearLocal;
            public float TriggerFloat;
            public bool TriggerPressed;
            public bool AXButtonDown, AXButtonPressed, BYButtonDown, BYButtonPressed;
            public bool TouchpadDown, TouchpadPressed;
            public Vector2 TouchpadAxes;
        }

        public class HapticBuzzer
        {
            public FVRHapticBuzzProfile Buzz_BeginInteraction = new FVRHapticBuzzProfile();
            public FVRHapticBuzzProfile Buzz_GunShot = new FVRHapticBuzzProfile();
        }

        public HandInput Input = new HandInput();
        public HapticBuzzer Buzzer = new HapticBuzzer();
        public Transform PalmTransform;
        public Transform WholeRig;
        public bool IsInStreamlinedMode;
        public FVRViveHand OtherHand;
        public FVRInteractiveObject CurrentInteractable;

        public void ForceSetInteractable(FVRInteractiveObject o) => CurrentInteractable = o;

        public void EndInteractionIfHeld(FVRInteractiveObject o)
        {
            if (CurrentInteractable == o) CurrentInteractable = null;
        }

        public void Buzz(FVRHapticBuzzProfile buzz)
        {
        }

        public void HandMadeGrabReleaseSound()
        {
        }
    }

    public class FVRQuickBeltSlot : MonoBehaviour
    {
        public FVRPhysicalObject CurObject;
    }

    public class FVRSceneSettings
    {
        public delegate void ShotFired(FVRFireArm firearm);

        public event ShotFired ShotFiredEvent;

        /// <summary>Called by the game when a gun fires; tells every listener.</summary>
        public void OnShotFired(FVRFireArm firearm) => ShotFiredEvent?.Invoke(firearm);
    }

    public class FVRMovementManager
    {
        /// <summary>Hands[0] is the left hand, Hands[1] the right.</summary>
        public FVRViveHand[] Hands;

        /// <summary>
        /// Always zero here; in the game it returns the player's smoothed movement velocity.
        /// </summary>
        public Vector3 GetFilteredVel() => Vector3.zero;
    }

    public enum FVRSoundEnvironment { None }

    public class FVRPlayerBody
    {
        public int GetPlayerIFF() => 0;
        public FVRSoundEnvironment GetCurrentSoundEnvironment() => FVRSoundEnvironment.None;
    }

    public class QuickbeltOptions
    {
        public enum BoltActionMode { Standard, Quickbolting }

        public BoltActionMode BoltActionModeSetting;
    }

    public class ControlOptions
    {
        public bool UseGunRigMode2;
    }

    public class GameOptions
    {
        public QuickbeltOptions QuickbeltOptions = new QuickbeltOptions();
        public ControlOptions ControlOptions = new ControlOptions();
    }

    /// <summary>The game manager, ready before any Awake.</summary>
    public static class GM
    {
        public static FVRSceneSettings CurrentSceneSettings = new FVRSceneSettings();
        public static FVRMovementManager CurrentMovementManager = new FVRMovementManager();
        public static FVRPlayerBody CurrentPlayerBody = new FVRPlayerBody();
        public static GameOptions Options = new GameOptions();
    }
}
