/*
 * Drives an open-bolt charging handle that must be tilted up before it can slide back, and passes
 * its travel to the bolt. While the handle is held, UpdateInteraction sets the tilt from the hand,
 * lets the handle follow the hand along the rail when unlocked, turns position and tilt into
 * states, and calls ChargingHandleHeld or ChargingHandleReleased. When it is not held, FVRUpdate
 * eases the handle forward and the tilt back down. Both paths play sounds by comparing the current
 * states with those saved at the end of the previous call.
 */
using UnityEngine;
using FistVR;

public class OpenBoltAltHandle : FVRInteractiveObject
{
    public enum HandleRot { Down, Mid, Up }
    public enum HandleState { Forward, Mid, Rear }

    [Header("References")]
    public OpenBoltReceiver Receiver;
    public OpenBoltReceiverBolt Bolt;

    [Header("Linear Travel")]
    public Transform Point_Fore;
    public Transform Point_Rear;

    [Header("Rotation / Tilt")]
    public Transform BoltHandleRoot;
    public Transform BoltHandle;

    public float ForwardSpeed = 1.5f;
    public float MinRot = 0f;
    public float MaxRot = 90f;
    /// <summary>
    /// Tilt thresholds in degrees. At or above UnlockThreshold the handle counts as Up, at or below
    /// MinRot + LockThreshold as Down, and Mid between them. With the defaults, 70 is Up, 3 is Down
    /// and 30 is Mid.
    /// </summary>
    public float UnlockThreshold = 65f;
    public float LockThreshold = 5f;
    /// <summary>
    /// Degrees per second for swinging the tilt back to MinRot. ForwardSpeed is the matching slide
    /// rate in local units per second.
    /// </summary>
    public float RotateSnapSpeed = 270f;

    public HandleRot CurRot = HandleRot.Down;
    public HandleRot LastRot = HandleRot.Down;

    public HandleState CurState = HandleState.Forward;
    public HandleState LastState = HandleState.Forward;

    /// <summary>
    /// Local Z of the forward and rear stops, captured once in Awake. The handle's current Z is
    /// compared directly against these for states and bolt travel.
    /// </summary>
    private float m_boltZ_forward;
    private float m_boltZ_rear;
    private float m_currentHandleZ;

    private float m_rotAngle;

    private bool m_hasReleasedBolt; // Tracks if the bolt has been released since the handle returned home

    protected void Awake()
    {
        base.Awake();
        m_boltZ_forward = Point_Fore.localPosition.z;
        m_boltZ_rear = Point_Rear.localPosition.z;
        m_currentHandleZ = BoltHandleRoot.localPosition.z;
        m_rotAngle = MinRot;
        m_hasReleasedBolt = true;
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        UpdateRotationFromHand(hand);

        // CurRot still holds the previous call's tilt here, because UpdateRotState runs below.
        // Sliding therefore unlocks one call after the angle crosses UnlockThreshold. Once off the
        // forward stop, the handle keeps following the hand whatever its tilt.
        if (CurRot == HandleRot.Up || CurState != HandleState.Forward)
        {
            Vector3 targetPos = GetClosestValidPoint(Point_Fore.position, Point_Rear.position, hand.Input.Pos);
            BoltHandleRoot.position = targetPos;
            m_currentHandleZ = BoltHandleRoot.localPosition.z;
        }

        UpdateHandleState();
        UpdateRotState();

        if (CurState != HandleState.Forward)
        {
            // InverseLerp gives 0 at the forward stop and 1 at the rear, clamped. For example,
            // with fore Z 0 and rear Z -0.1, a handle at -0.05 gives 0.5.
            float handleScalar = Mathf.InverseLerp(m_boltZ_forward, m_boltZ_rear, m_currentHandleZ);
            Bolt.ChargingHandleHeld(handleScalar);
        }
        else if (CurRot != HandleRot.Down)
        {
            Bolt.ChargingHandleHeld(0f);
        }

        // ChargingHandleReleased is sent once per return home, after the handle has been away from
        // the forward, tilted-down pose.
        if (CurState == HandleState.Forward && CurRot == HandleRot.Down)
        {
            if (!m_hasReleasedBolt)
            {
                Bolt.ChargingHandleReleased();
                m_hasReleasedBolt = true;
            }
        }
        else
        {
            m_hasReleasedBolt = false;
        }

        HandleRotAudioEvents();
        HandleStateAudioEvents();

        LastRot = CurRot;
        LastState = CurState;
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        if (!IsHeld)
        {
            // Slides the handle home. The 0.001 tolerance is tighter than the 0.005 used by
            // UpdateHandleState, so the state reads Forward slightly before the slide stops.
            if (Mathf.Abs(m_currentHandleZ - m_boltZ_forward) > 0.001f)
            {
                m_currentHandleZ = Mathf.MoveTowards(m_currentHandleZ, m_boltZ_forward, Time.deltaTime * ForwardSpeed);
                BoltHandleRoot.localPosition = new Vector3(BoltHandleRoot.localPosition.x, BoltHandleRoot.localPosition.y, m_currentHandleZ);

                if (CurState != HandleState.Forward)
                {
                    float handleScalar = Mathf.InverseLerp(m_boltZ_forward, m_boltZ_rear, m_currentHandleZ);
                    Bolt.ChargingHandleHeld(handleScalar);
                }
            }

            // This uses the state from the previous update, since UpdateHandleState runs below.
            // Tilt snaps back only when the handle is not at the rear stop.
            if (CurState == HandleState.Forward || CurState == HandleState.Mid)
            {
                if (m_rotAngle > MinRot + 0.5f)
                {
                    m_rotAngle = Mathf.MoveTowards(m_rotAngle, MinRot, Time.deltaTime * RotateSnapSpeed);
                    BoltHandle.localEulerAngles = new Vector3(0, 0, m_rotAngle);
                }
            }

            UpdateHandleState();
            UpdateRotState();

            if (CurState == HandleState.Forward && CurRot == HandleRot.Down && !m_hasReleasedBolt)
            {
                Bolt.ChargingHandleReleased();
                m_hasReleasedBolt = true;
            }

            HandleStateAudioEvents();
            HandleRotAudioEvents();

            LastRot = CurRot;
            LastState = CurState;
        }
    }

    private void UpdateRotationFromHand(FVRViveHand hand)
    {
        Vector3 dirToHand = hand.Input.Pos - BoltHandle.position;
        dirToHand = Vector3.ProjectOnPlane(dirToHand, BoltHandleRoot.forward).normalized;

        Vector3 zeroRef = BoltHandleRoot.right;
        // Atan2 of the sine and cosine parts gives the signed angle from the root's right axis
        // about its forward axis, in the range -180 to 180. A hand along right reads 0 and along
        // up reads 90. The clamp turns a hand below right into MinRot.
        float signedAngle = Mathf.Atan2(Vector3.Dot(BoltHandleRoot.forward, Vector3.Cross(zeroRef, dirToHand)), Vector3.Dot(zeroRef, dirToHand)) * Mathf.Rad2Deg;

        m_rotAngle = Mathf.Clamp(signedAngle, MinRot, MaxRot);
        BoltHandle.localEulerAngles = new Vector3(0, 0, m_rotAngle);
    }

    private void UpdateRotState()
    {
        if (m_rotAngle >= UnlockThreshold) CurRot = HandleRot.Up;
        else if (m_rotAngle <= MinRot + LockThreshold) CurRot = HandleRot.Down;
        else CurRot = HandleRot.Mid;
    }

    private void UpdateHandleState()
    {
        if (Mathf.Abs(m_currentHandleZ - m_boltZ_forward) < 0.005f) CurState = HandleState.Forward;
        else if (Mathf.Abs(m_currentHandleZ - m_boltZ_rear) < 0.005f) CurState = HandleState.Rear;
        else CurState = HandleState.Mid;
    }

    private void HandleRotAudioEvents()
    {
        if (Receiver == null) return;
        // WENT UP: Unlocking
        if (CurRot == HandleRot.Up && LastRot != HandleRot.Up) Receiver.PlayAudioEvent(FirearmAudioEventType.HandleUp, 1f);
        // WENT DOWN: Locking
        else if (CurRot == HandleRot.Down && LastRot != HandleRot.Down) Receiver.PlayAudioEvent(FirearmAudioEventType.HandleDown, 1f);
    }

    private void HandleStateAudioEvents()
    {
        if (Receiver == null) return;

        // WENT BACK: Reached the rear
        if (CurState == HandleState.Rear && LastState != HandleState.Rear) Receiver.PlayAudioEvent(FirearmAudioEventType.HandleBack, 1f);
        // WENT FORWARD: Reached the front
        else if (CurState == HandleState.Forward && LastState != HandleState.Forward) Receiver.PlayAudioEvent(FirearmAudioEventType.HandleForward, 1f);
    }
}
