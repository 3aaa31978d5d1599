/*
 * A firearm that fires from the holding hand's trigger, taking each round from an optional chamber
 * or, without one, straight from the magazine. FVRUpdate runs the timers and animates the trigger
 * and magazine release. UpdateInteraction reads the trigger and either the streamlined buttons or
 * the touchpad to cycle the selector, drop the magazine and decide whether Fire runs. Fire spends
 * the round, launches its projectile, applies recoil and sound, and can eject a casing. It then
 * refills the chamber from the magazine, which LoadMag also does on insertion.
 */
using System;
using UnityEngine;
using FistVR;

public class SimpleFirearm : FVRFireArm
{
    /// <summary>
    /// One selector position. ModeType decides whether and how the trigger fires. EngagementDelay
    /// holds the trigger value at zero after each reset. BurstAmount is how many shots a burst
    /// allows.
    /// </summary>
    [Serializable]
    public class SimpleFireSelectorMode
    {
        public float SelectorPosition;
        public ClosedBoltWeapon.FireSelectorModeType ModeType;
        public float EngagementDelay;
        public int BurstAmount = 3;
    }

    [Header("Debugging")]
    public bool DebugLogging = false;

    [Header("Optional Chamber")]
    [Tooltip("Leave this blank if the gun does not use a chamber and fires directly from the magazine.")]
    public FVRFireArmChamber Chamber;

    [Header("Bullet Ejection Configuration")]
    [Tooltip("If true, spent casings will be silently deleted instead of spawning physical brass.")]
    public bool DisableCaseEjections = false;
    public Transform RoundPos_Ejection;
    /// <summary>
    /// Casing velocity and spin, expressed along the gun's own right, up and forward axes.
    /// </summary>
    public Vector3 EjectionSpeed = new Vector3(4.0f, 2.5f, -1.2f);
    public Vector3 EjectionSpin = new Vector3(20f, 180f, 30f);

    [Header("Trigger Animation")]
    public bool HasTrigger = true;
    public Transform Trigger;
    public float Trigger_ForwardValue;
    public float Trigger_RearwardValue;
    public FVRPhysicalObject.Axis TriggerAxis;
    /// <summary>
    /// The trigger fires at 0.8 or above and resets only at 0.4 or below. The gap between them
    /// keeps a trigger resting near one value from toggling.
    /// </summary>
    public float TriggerFiringThreshold = 0.8f;
    public float TriggerResetThreshold = 0.4f;
    public FVRPhysicalObject.InterpStyle TriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;

    [Header("Fire Selector Configuration")]
    public Transform FireSelectorSwitch;
    public FVRPhysicalObject.Axis FireSelector_Axis;
    public FVRPhysicalObject.InterpStyle FireSelector_InterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
    public SimpleFireSelectorMode[] FireSelector_Modes;

    [Header("Magazine Release Button")]
    public bool HasMagReleaseButton = true;
    public Transform MagazineReleaseButton;
    public FVRPhysicalObject.InterpStyle MagReleaseInterp;
    public Vector3 MagReleaseUnpressed;
    public Vector3 MagReleasePressed;

    private float m_triggerFloat;
    private bool m_hasTriggerReset = true;
    private int m_fireSelectorMode;
    /// <summary>
    /// Shots left in the current burst. It is refilled from the current mode's BurstAmount on each
    /// trigger reset.
    /// </summary>
    private int m_CamBurst;
    private float m_engagementDelay;
    private float m_timeSinceFiredShot = 1f;
    private bool m_isMagReleaseHeld;
    private bool m_wasMagReleaseHeldDown;

    public override void Awake()
    {
        base.Awake();
        if (Chamber != null)
        {
            // Registers the chamber with the base class. A gun without one fires directly from the
            // magazine.
            FChambers.Add(Chamber);
        }
        ResetCamBurst();
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        if (m_engagementDelay > 0f)
        {
            m_engagementDelay -= Time.deltaTime;
        }

        if (m_timeSinceFiredShot < 1f)
        {
            m_timeSinceFiredShot += Time.deltaTime;
        }

        UpdateComponents();
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        UpdateInputAndAnimate(hand);
    }

    public override void LoadMag(FVRFireArmMagazine mag)
    {
        base.LoadMag(mag);
        if (mag != null)
        {
            // A magazine inserted while the chamber is empty chambers its top round at once.
            AutoChamberFromMag();
        }
    }

    public override void EjectMag(bool PhysicalRelease = false)
    {
        base.EjectMag(PhysicalRelease);
    }

    private void UpdateInputAndAnimate(FVRViveHand hand)
    {
        m_isMagReleaseHeld = false;

        if (IsAltHeld) return;

        // Handle trigger float updates safely
        if (m_hasTriggeredUpSinceBegin && m_engagementDelay <= 0f)
        {
            m_triggerFloat = hand.Input.TriggerFloat;
        }
        else
        {
            m_triggerFloat = 0f;
        }

        // Handle Trigger Reset logic
        if (!m_hasTriggerReset && m_triggerFloat <= TriggerResetThreshold)
        {
            m_hasTriggerReset = true;
            if (FireSelector_Modes.Length > 0)
            {
                m_CamBurst = FireSelector_Modes[m_fireSelectorMode].BurstAmount;
                m_engagementDelay = FireSelector_Modes[m_fireSelectorMode].EngagementDelay;
            }
            PlayAudioEvent(FirearmAudioEventType.TriggerReset);
        }

        // --- HARDCODED STREAMLINED BUTTONS (BY = Selector, AX = Mag Release) ---
        if (hand.IsInStreamlinedMode)
        {
            if (hand.Input.BYButtonDown)
            {
                ToggleFireSelector();
            }
            if (hand.Input.AXButtonDown)
            {
                ReleaseMag();
            }
            if (hand.Input.AXButtonPressed)
            {
                m_isMagReleaseHeld = true;
            }
        }
        // --- HARDCODED TRADITIONAL TOUCHPAD ACCESS (Left = Selector, Down = Mag) ---
        else
        {
            Vector2 touchAxes = hand.Input.TouchpadAxes;

            if (hand.Input.TouchpadDown)
            {
                // Presses within 0.2 of the centre are ignored. Otherwise a press within 45
                // degrees of left cycles the selector, and one within 45 degrees of down drops the
                // magazine. For example, axes (-0.7, -0.3) lie about 23 degrees from left.
                if (touchAxes.magnitude > 0.2f)
                {
                    if (Vector2.Angle(touchAxes, Vector2.left) <= 45f)
                    {
                        ToggleFireSelector();
                    }
                    else if (Vector2.Angle(touchAxes, Vector2.down) <= 45f)
                    {
                        ReleaseMag();
                    }
                }
            }

            if (hand.Input.TouchpadPressed)
            {
                if (touchAxes.magnitude > 0.2f)
                {
                    // On the touchpad, the button shows as pressed only when a button transform is
                    // assigned. The streamlined branch has no such check.
                    if (Vector2.Angle(touchAxes, Vector2.down) <= 45f && MagazineReleaseButton != null)
                    {
                        m_isMagReleaseHeld = true;
                    }
                }
            }
        }

        // Firing Logic
        if (FireSelector_Modes.Length > 0 && m_hasTriggeredUpSinceBegin)
        {
            ClosedBoltWeapon.FireSelectorModeType modeType = FireSelector_Modes[m_fireSelectorMode].ModeType;
            if (modeType != ClosedBoltWeapon.FireSelectorModeType.Safe)
            {
                if (m_triggerFloat >= TriggerFiringThreshold)
                {
                    // Semi-auto needs a fresh reset, full auto fires on every call past the
                    // threshold, and burst fires while shots remain. With BurstAmount 3, one pull
                    // fires three calls in a row and then waits for the trigger to drop to 0.4. A
                    // failed Fire leaves the count unchanged.
                    if (m_hasTriggerReset || modeType == ClosedBoltWeapon.FireSelectorModeType.FullAuto || (modeType == ClosedBoltWeapon.FireSelectorModeType.Burst && m_CamBurst > 0))
                    {
                        m_hasTriggerReset = false;
                        if (Fire())
                        {
                            if (m_CamBurst > 0)
                            {
                                m_CamBurst--;
                            }
                        }
                    }
                }
            }
        }
    }

    private void ToggleFireSelector()
    {
        // With one mode or none, the selector does nothing.
        if (FireSelector_Modes.Length > 1)
        {
            m_fireSelectorMode++;
            if (m_fireSelectorMode >= FireSelector_Modes.Length)
            {
                m_fireSelectorMode = 0;
            }

            SimpleFireSelectorMode mode = FireSelector_Modes[m_fireSelectorMode];

            // Burst count and delay are refreshed here only when the trigger is nearly released
            // (below 0.1). Otherwise they wait for the next trigger reset.
            if (m_triggerFloat < 0.1f)
            {
                m_CamBurst = mode.BurstAmount;
                m_engagementDelay = 0f;
            }

            PlayAudioEvent(FirearmAudioEventType.FireSelector);

            if (FireSelectorSwitch != null)
            {
                SetAnimatedComponent(FireSelectorSwitch, mode.SelectorPosition, FireSelector_InterpStyle, FireSelector_Axis);
            }
        }
    }

    private void ResetCamBurst()
    {
        if (FireSelector_Modes.Length > 0)
        {
            m_CamBurst = FireSelector_Modes[m_fireSelectorMode].BurstAmount;
        }
        m_engagementDelay = 0f;
    }

    public void ReleaseMag()
    {
        if (Magazine != null)
        {
            EjectMag(false);
        }
    }

    private void AutoChamberFromMag()
    {
        // Only fills an empty chamber, and only from a magazine that still has a round.
        if (Chamber != null && !Chamber.IsFull && Magazine != null && Magazine.HasARound())
        {
            GameObject roundGO = Magazine.RemoveRound(false);
            if (roundGO != null)
            {
                FVRFireArmRound round = roundGO.GetComponent<FVRFireArmRound>();
                if (round != null)
                {
                    Chamber.SetRound(round, false);
                    Chamber.PlayChamberingAudio();
                }
            }
        }
    }

    public bool Fire()
    {
        FVRFireArmRound round = null;

        // Chamber Fire Logic
        if (Chamber != null)
        {
            // An empty chamber or a spent round means no shot, so Fire returns false.
            if (!Chamber.IsFull || Chamber.IsSpent)
            {
                return false;
            }

            round = Chamber.GetRound();
            // The round is marked spent here, and the chamber is cleared at the end of Fire so the
            // next round can load.
            Chamber.IsSpent = true;
            Chamber.UpdateProxyDisplay();
        }
        // Direct Mag Fire without Chamber
        else
        {
            if (Magazine == null || !Magazine.HasARound())
            {
                return false;
            }

            GameObject roundGO = Magazine.RemoveRound(false);
            if (roundGO != null)
            {
                round = roundGO.GetComponent<FVRFireArmRound>();
            }
        }

        if (round == null) return false;

        m_timeSinceFiredShot = 0f;

        if (m_hand != null)
        {
            m_hand.Buzz(m_hand.Buzzer.Buzz_GunShot);
            // Double buzz if currently holding the gun with both hands
            if (AltGrip != null && AltGrip.m_hand != null)
            {
                AltGrip.m_hand.Buzz(AltGrip.m_hand.Buzzer.Buzz_GunShot);
            }
        }

        // --- Spawning & Launching the Ballistic Projectile ---
        if (round.BallisticProjectilePrefab != null)
        {
            Transform muzzleTransform = GetMuzzle();
            // The projectile spawns at the muzzle, faces along it and is fired at the prefab's own
            // base muzzle velocity.
            GameObject projectileGO = UnityEngine.Object.Instantiate(round.BallisticProjectilePrefab, muzzleTransform.position, muzzleTransform.rotation);

            BallisticProjectile projectile = projectileGO.GetComponent<BallisticProjectile>();
            if (projectile != null)
            {
                // Set up the Identity, Friendly Fire (IFF)
                projectile.SetSource_IFF(GM.CurrentPlayerBody.GetPlayerIFF());
                projectile.Fire(projectile.MuzzleVelocityBase, projectileGO.transform.forward, this, true);
            }
        }

        FireMuzzleSmoke();

        bool isStabilized = IsTwoHandStabilized();
        bool hasAltGrip = AltGrip != null;
        bool isShoulderStabilized = IsShoulderStabilized();

        Recoil(isStabilized, hasAltGrip, isShoulderStabilized, null, 1f);

        PlayAudioGunShot(round, GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);

        if (!DisableCaseEjections && RoundPos_Ejection != null)
        {
            // Converts the local ejection values into world velocity. With the default (4, 2.5,
            // -1.2), the casing moves 4 toward the gun's right, 2.5 up and 1.2 back. The player's
            // filtered movement velocity is added on top.
            Vector3 vel = transform.right * EjectionSpeed.x + transform.up * EjectionSpeed.y + transform.forward * EjectionSpeed.z;
            Vector3 angularVel = transform.right * EjectionSpin.x + transform.up * EjectionSpin.y + transform.forward * EjectionSpin.z;

            GameObject ejectedRoundGO = UnityEngine.Object.Instantiate(round.gameObject, RoundPos_Ejection.position, RoundPos_Ejection.rotation);
            FVRFireArmRound ejectedRound = ejectedRoundGO.GetComponent<FVRFireArmRound>();

            if (ejectedRound != null)
            {
                ejectedRound.SetIFF(GM.CurrentPlayerBody.GetPlayerIFF());
                ejectedRound.RootRigidbody.velocity = vel + GM.CurrentMovementManager.GetFilteredVel();
                ejectedRound.RootRigidbody.angularVelocity = angularVel;
                ejectedRound.SetKillCounting(true);
                ejectedRound.Fire();
            }
        }

        // Load the next round from the magazine into the chamber
        if (Chamber != null)
        {
            // Clearing the chamber first lets AutoChamberFromMag treat it as empty. If no rounds
            // are left it stays empty, and the next Fire returns false.
            Chamber.SetRound(null, false);
            AutoChamberFromMag();
        }

        return true;
    }

    private void UpdateComponents()
    {
        // Animate Trigger Float
        if (HasTrigger && Trigger != null)
        {
            // The trigger pose follows the trigger value, so 0.5 sits halfway between the forward
            // and rearward values.
            SetAnimatedComponent(Trigger, Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, m_triggerFloat), TriggerInterpStyle, TriggerAxis);
        }

        // Animate Magazine Release Button
        if (HasMagReleaseButton && MagazineReleaseButton != null)
        {
            // The button is either fully pressed or fully unpressed. SetAnimatedComponent runs
            // only when that changes, not every frame.
            float pressedAmount = m_isMagReleaseHeld ? 1f : 0f;
            Vector3 buttonPose = Vector3.Lerp(MagReleaseUnpressed, MagReleasePressed, pressedAmount);
            if (m_wasMagReleaseHeldDown != m_isMagReleaseHeld)
            {
                m_wasMagReleaseHeldDown = m_isMagReleaseHeld;
                SetAnimatedComponent(MagazineReleaseButton, buttonPose, MagReleaseInterp);
            }
        }
    }

    private void LogDebug(string message)
    {
        if (DebugLogging)
        {
            Debug.Log("SimpleFirearm: " + message);
        }
    }
}
