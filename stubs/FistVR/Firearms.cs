// Stand-in for the game's firearm types (namespace FistVR): guns, slides, bolts, magazines, rounds and
// attachments. Not the game: no ballistics, physics or sound; each member does the plain thing its
// name says and keeps what a run needs to read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FireArmMagazineType { mNone, mTypeA, mTypeB }

    public enum FVRFireArmMechanicalAccuracyClass { None, Suppressed }

    public enum FirearmAudioEventType { TriggerReset, FireSelector, HandleUp, HandleDown, HandleBack, HandleForward }

    [Serializable]
    public class AudioEvent
    {
        public List<AudioClip> Clips = new List<AudioClip>();
        public Vector2 VolumeRange = new Vector2(1f, 1f);
    }

    public class FVRFirearmMagazineAudioSet
    {
    }

    public class FVRFireArmRecoilProfile
    {
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public enum MuzzleState { None, Suppressed }

        [Serializable]
        public class SecondaryMagazineSlot
        {
            public FVRFireArmMagazine Magazine;
        }

        public FVRFireArmMagazine Magazine;
        public FireArmMagazineType MagazineType;
        public Transform MagazineMountPos;
        public Transform MagazineEjectPos;
        public SecondaryMagazineSlot[] SecondaryMagazineSlots;
        public Transform StockPos;
        public bool HasActiveShoulderStock;
        public Transform MuzzlePos;
        public List<FVRFireArmChamber> FChambers = new List<FVRFireArmChamber>();

        public MuzzleState DefaultMuzzleState;
        public FVRFireArmMechanicalAccuracyClass DefaultMuzzleDamping;
        public MuzzleState CurrentMuzzleState;
        public FVRFireArmMechanicalAccuracyClass CurrentMuzzleDamping;

        /// <summary>The last sounds asked for; nothing is heard.</summary>
        public AudioEvent LastHandlingAudio;
        public FirearmAudioEventType? LastAudioEvent;

        public virtual void LoadMag(FVRFireArmMagazine mag) => Magazine = mag;

        /// <summary>
        /// Only clears the reference; in the game the magazine is also released from the gun and
        /// the eject sound plays.
        /// </summary>
        public virtual void EjectMag(bool PhysicalRelease = false) => Magazine = null;

        public void EjectSecondaryMagFromSlot(int index, bool PhysicalRelease = false) => SecondaryMagazineSlots[index].Magazine = null;

        public void UpdateCurrentMuzzle()
        {
            CurrentMuzzleState = DefaultMuzzleState;
            CurrentMuzzleDamping = DefaultMuzzleDamping;
        }

        public Transform GetMuzzle() => MuzzlePos;

        public void PlayAudioAsHandling(AudioEvent ev, Vector3 pos) => LastHandlingAudio = ev;

        public void PlayAudioEvent(FirearmAudioEventType eType, float pitchmod = 1f) => LastAudioEvent = eType;

        public void PlayAudioGunShot(FVRFireArmRound round, FVRSoundEnvironment env, float pitchmod = 1f)
        {
        }

        public void FireMuzzleSmoke()
        {
        }

        /// <summary>
        /// Empty here; in the game this kicks the held gun according to its recoil profile and the
        /// stabilisation flags.
        /// </summary>
        public void Recoil(bool twoHandStabilized, bool foregripStabilized, bool shoulderStabilized, FVRFireArmRecoilProfile overrideprofile = null, float verticalMult = 1f)
        {
        }
    }

    public class Handgun : FVRFireArm
    {
        public HandgunSlide Slide;
        public bool IsSafetyEngaged;

        public void ToggleSafety() => IsSafetyEngaged = !IsSafetyEngaged;
    }

    public class HandgunSlide : FVRInteractiveObject
    {
        /// <summary>Locked and the values after it mean the slide is held back.</summary>
        public enum SlidePos { Forward, ForwardToMid, Locked, LockedToRear, Rear }

        public SlidePos CurPos;
        public Transform Point_Slide_Forward;
        public Transform Point_Slide_Rear;
        public float Speed_Forward, Speed_Rearward, Speed_Held, SpringStiffness;

        /// <summary>How many firing impulses the slide was given; the stand-in moves nothing.</summary>
        public int FiringImpulses;

        private float m_slideZ_current;

        public void ImpartFiringImpulse() => FiringImpulses++;
    }

    public class ClosedBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, ForwardToMid, Locked, LockedToRear, Rear }

        public BoltPos CurPos;
        public Transform Point_Bolt_Forward, Point_Bolt_Rear, Point_Bolt_LockPoint, Point_Bolt_SafetyLock;
        public bool UsesAKSafetyLock;
        public float Speed_Forward, Speed_Rearward, SpringStiffness;

        private float m_boltZ_forward, m_boltZ_rear, m_boltZ_lock, m_boltZ_current, m_boltZ_safetylock;

        public override void Awake()
        {
            base.Awake();
            m_boltZ_forward = Z(Point_Bolt_Forward);
            m_boltZ_rear = Z(Point_Bolt_Rear);
            m_boltZ_lock = Z(Point_Bolt_LockPoint);
            m_boltZ_safetylock = Z(Point_Bolt_SafetyLock);
            m_boltZ_current = transform.localPosition.z;
        }

        private static float Z(Transform point) => point != null ? point.localPosition.z : 0f;

        public bool IsBoltLocked() => CurPos == BoltPos.Locked;

        public void SnapToRear() => m_boltZ_current = m_boltZ_rear;

        /// <summary>Puts the bolt at its current z and reads its position from it.</summary>
        public void UpdateBolt()
        {
            Vector3 p = transform.localPosition;
            transform.localPosition = new Vector3(p.x, p.y, m_boltZ_current);
            if (Mathf.Approximately(m_boltZ_current, m_boltZ_forward)) CurPos = BoltPos.Forward;
            else if (Mathf.Approximately(m_boltZ_current, m_boltZ_rear)) CurPos = BoltPos.Rear;
            else if (Mathf.Approximately(m_boltZ_current, m_boltZ_lock)) CurPos = BoltPos.Locked;
            else CurPos = BoltPos.ForwardToMid;
        }
    }

    public class ClosedBoltWeapon : FVRFireArm
    {
        public enum FireSelectorModeType { Safe, Single, Burst, FullAuto }

        public ClosedBolt Bolt;
        public bool HasBoltReleaseButton;
        public bool ReciprocatesOnShot;
    }

    public class ClosedBoltHandle : FVRInteractiveObject
    {
        public enum HandlePos { Forward, ForwardToMid, Rear }

        public HandlePos CurPos;
        public float Speed_Forward;
    }

    public class OpenBoltReceiver : FVRFireArm
    {
        public OpenBoltReceiverBolt Bolt;
        public Transform Trigger;
        public InterpStyle TriggerInterpStyle;
        public float Trigger_ForwardValue;

        private float m_triggerFloat;
        private bool m_isSeerEngaged;
        private bool m_hasTriggerCycled;
    }

    public class OpenBoltReceiverBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, ForwardToMid, Locked, LockedToRear, Rear }

        public BoltPos CurPos;
        public Transform Point_Bolt_Forward, Point_Bolt_Rear;
        public float BoltSpeed_Forward, BoltSpeed_Rearward, BoltSpringStiffness;

        /// <summary>Holds the bolt at fraction l of its travel, 0 forward and 1 rear.</summary>
        public void ChargingHandleHeld(float l)
        {
            Vector3 p = transform.localPosition;
            transform.localPosition = new Vector3(p.x, p.y, Mathf.Lerp(Point_Bolt_Forward.localPosition.z, Point_Bolt_Rear.localPosition.z, l));
            CurPos = l <= 0f ? BoltPos.Forward : l >= 1f ? BoltPos.Rear : BoltPos.ForwardToMid;
        }

        /// <summary>Lets the bolt go forward.</summary>
        public void ChargingHandleReleased() => ChargingHandleHeld(0f);
    }

    public class FVRFireArmMagazine : FVRPhysicalObject
    {
        public FireArmMagazineType MagazineType;
        public FVRFirearmMagazineAudioSet ProfileOverride;
        public bool UsesOverrideInOut;
        public int m_numRounds;

        /// <summary>The round this magazine holds, handed out by RemoveRound.</summary>
        public GameObject RoundPrefab;

        public bool HasARound() => m_numRounds > 0;

        public GameObject RemoveRound(bool b)
        {
            m_numRounds--;
            return RoundPrefab;
        }
    }

    public class FVRFireArmChamber : MonoBehaviour
    {
        public bool IsFull;
        public bool IsSpent;

        private FVRFireArmRound m_round;

        public FVRFireArmRound GetRound() => m_round;

        /// <summary>Null empties the chamber.</summary>
        public void SetRound(FVRFireArmRound round, bool animate = false)
        {
            m_round = round;
            IsFull = round != null;
            IsSpent = false;
        }

        public void PlayChamberingAudio()
        {
        }

        public void UpdateProxyDisplay()
        {
        }
    }

    public class FVRFireArmRound : FVRPhysicalObject
    {
        public GameObject BallisticProjectilePrefab;

        public void SetIFF(int iff)
        {
        }

        public void SetKillCounting(bool b)
        {
        }

        public void Fire()
        {
        }
    }

    public class BallisticProjectile : MonoBehaviour
    {
        public float MuzzleVelocityBase;

        /// <summary>The velocity it was fired with; it does not fly.</summary>
        public Vector3 m_velocity;

        public void SetSource_IFF(int iff)
        {
        }

        public void Fire(float muzzleVelocity, Vector3 direction, FVRFireArm firearm, bool isFirstProjectile)
        {
            m_velocity = direction.normalized * muzzleVelocity;
        }
    }

    public class FVRFireArmAttachment : FVRPhysicalObject
    {
        /// <summary>The root object the attachment is mounted on: the nearest physical object above it,
        /// or, when that is an attachment, the root object that one is mounted on.</summary>
        public FVRPhysicalObject GetRootObject()
        {
            FVRPhysicalObject mount = transform.parent == null ? null : transform.parent.GetComponentInParent<FVRPhysicalObject>();
            return mount is FVRFireArmAttachment attachment ? attachment.GetRootObject() : mount;
        }
    }

    public class LaserLightAttachment : FVRFireArmAttachment
    {
        [Serializable]
        public class LaserLightSetting
        {
        }

        public List<LaserLightSetting> Settings = new List<LaserLightSetting>();
        public int SettingsIndex;
    }

    public class ReflexSightController : MonoBehaviour
    {
        public List<Renderer> ReflexSightRenderers = new List<Renderer>();
        public List<float> ReticleIlluminations = new List<float>();
        public int ReticleIlluminationIndex;
    }

    public class FVRFireArmReloadTriggerWell : MonoBehaviour
    {
        public bool UsesTypeOverride;
        public FireArmMagazineType TypeOverride;
    }
}
