/*
 * Tests the bolt, handle, regulator, safety and timing components. Each test builds its own object
 * tree with Item, Child and Point and assigns every field before calling SetActive(true). It then
 * drives the components by stepping Frames, by setting hand input, or by calling interaction
 * methods directly. Results are read from public fields, from private fields through Field, and
 * from console text captured by Console. No state carries from one test to the next except the
 * shared GM options, which the quickbolting test sets.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;
using Xunit;

public class BoltTests : SceneTest
{
    [Fact]
    public void InvertedBoltSwapsItsPointsAndCachedZsAndRestsAtTheOldForward()
    {
        GameObject go = Item("gun");
        GameObject boltObject = Child(go, "bolt");
        ClosedBolt bolt = boltObject.AddComponent<ClosedBolt>();
        // Forward sits at z 0 and rear at -0.1. The lock and safety-lock points lie between them,
        // at -0.06 and -0.02.
        Transform forward = bolt.Point_Bolt_Forward = Point(go, 0f);
        Transform rear = bolt.Point_Bolt_Rear = Point(go, -0.1f);
        bolt.Point_Bolt_LockPoint = Point(go, -0.06f);
        bolt.Point_Bolt_SafetyLock = Point(go, -0.02f);
        // Turned on so that the safety-lock point takes part, which lets its cached z be asserted
        // below.
        bolt.UsesAKSafetyLock = true;
        boltObject.AddComponent<InvertClosedBolt>();
        go.SetActive(true);
        Frames(1);

        // After one frame the inverter has traded the forward and rear references. The cached
        // forward z is now -0.1 and the rear z is 0, while the lock and safety-lock z values still
        // follow their own points.
        Assert.Same(rear, bolt.Point_Bolt_Forward);
        Assert.Same(forward, bolt.Point_Bolt_Rear);
        Assert.Equal(-0.1f, Field<float>(bolt, "m_boltZ_forward"));
        Assert.Equal(0f, Field<float>(bolt, "m_boltZ_rear"));
        Assert.Equal(-0.06f, Field<float>(bolt, "m_boltZ_lock"));
        Assert.Equal(-0.02f, Field<float>(bolt, "m_boltZ_safetylock"));
        // The bolt stays where it was built, at z 0. That is the old forward point, which is now
        // the rear, so its current z is 0 and CurPos reads Rear.
        Assert.Equal(0f, Field<float>(bolt, "m_boltZ_current"));
        Assert.Equal(0f, boltObject.transform.localPosition.z);
        Assert.Equal(ClosedBolt.BoltPos.Rear, bolt.CurPos);
    }

    [Fact]
    public void BoltReleaseLaunchesTheHandleAndAHandleLeftBackIsSentForward()
    {
        GameObject go = Item("gun");
        ClosedBoltWeapon gun = go.AddComponent<ClosedBoltWeapon>();
        gun.HasBoltReleaseButton = true;
        gun.Bolt = Child(go, "bolt").AddComponent<ClosedBolt>();
        // The bolt starts Locked and the handle starts Rear. The first frame must leave the
        // handle's forward speed at 0, because nothing has been released yet.
        gun.Bolt.CurPos = ClosedBolt.BoltPos.Locked;
        ClosedBoltHandle handle = Child(go, "handle").AddComponent<ClosedBoltHandle>();
        handle.CurPos = ClosedBoltHandle.HandlePos.Rear;
        BoltReleaseChargingHandle release = go.AddComponent<BoltReleaseChargingHandle>();
        release.Weapon = gun;
        release.Handle = handle;
        release.LaunchSpeed = 7f;
        release.HandleReturnsManually = true;
        go.SetActive(true);
        Frames(1);
        Assert.Equal(0f, handle.Speed_Forward);

        // The bolt moving to Forward counts as a release: the next frame sets the handle's forward
        // speed to LaunchSpeed, 7. Once the handle reports Forward, the speed goes back to 0.
        gun.Bolt.CurPos = ClosedBolt.BoltPos.Forward;
        Frames(1);
        Assert.Equal(7f, handle.Speed_Forward);
        handle.CurPos = ClosedBoltHandle.HandlePos.Forward;
        Frames(1);
        Assert.Equal(0f, handle.Speed_Forward);

        // With HandleReturnsManually set, a handle left at Rear behind a forward bolt is not
        // pushed, and its speed stays 0. Clearing the flag makes the next frame send it forward at
        // 7.
        handle.CurPos = ClosedBoltHandle.HandlePos.Rear;
        Frames(1);
        Assert.Equal(0f, handle.Speed_Forward);
        release.HandleReturnsManually = false;
        Frames(1);
        Assert.Equal(7f, handle.Speed_Forward);

        // A handle with a forward speed of its own keeps it once forward, so it still returns
        // from mid-travel.
        handle.CurPos = ClosedBoltHandle.HandlePos.Forward;
        handle.Speed_Forward = 3f;
        // The first component is disabled so that only the new one acts. The new one starts after
        // the handle's speed was set to 3, and the assert checks that it leaves that 3 in place.
        release.enabled = false;
        release = go.AddComponent<BoltReleaseChargingHandle>();
        (release.Weapon, release.Handle) = (gun, handle);
        Frames(1);
        Assert.Equal(3f, handle.Speed_Forward);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GasRegulatorClickAppliesTheNextSettingToEitherBolt(bool openBolt)
    {
        GameObject go = Item("gun");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        GameObject boltObject = Child(go, "bolt");
        // Exactly one of open and closed is created and the other is null. The local Bolt function
        // reads the speed and stiffness fields of whichever one exists.
        OpenBoltReceiverBolt open = openBolt ? boltObject.AddComponent<OpenBoltReceiverBolt>() : null;
        ClosedBolt closed = openBolt ? null : boltObject.AddComponent<ClosedBolt>();
        GasRegulator regulator = Child(go, "regulator").AddComponent<GasRegulator>();
        regulator.Firearm = gun;
        regulator.BoltObject = boltObject;
        regulator.Settings = new[] { Regulator("Low", 0f, 5f), Regulator("High", 0.02f, 8f) };
        regulator.RegulatorGeo = Child(go, "geo").transform;
        regulator.TextRoot = Child(go, "text");
        regulator.TextField = regulator.TextRoot.AddComponent<UnityEngine.UI.Text>();
        go.SetActive(true);
        float[] Bolt() => openBolt
            ? new[] { open.BoltSpeed_Forward, open.BoltSpeed_Rearward, open.BoltSpringStiffness }
            : new[] { closed.Speed_Forward, closed.Speed_Rearward, closed.SpringStiffness };
        // On activation the first setting, Low, is already applied: forward 5, rearward -5 and
        // stiffness 50.
        Assert.Equal(new[] { 5f, -5f, 50f }, Bolt());

        // One click moves to the next setting, High. It applies 8, -8 and 80, moves the selector
        // geometry to x 0.02, writes the name into the text field and shows the text root.
        regulator.SimpleInteraction(Hand());
        Assert.Equal(new[] { 8f, -8f, 80f }, Bolt());
        Assert.Equal(0.02f, regulator.RegulatorGeo.localPosition.x, 5);
        Assert.Equal("High", regulator.TextField.text);
        Assert.True(regulator.TextRoot.activeSelf);
        // A single frame of 2.1 s hides the text root again, so the label times out in under 2.1
        // s.
        Frames(1, 2.1f);
        Assert.False(regulator.TextRoot.activeSelf);
    }

    /// <summary>
    /// Builds a setting from one speed: rearward is the negated speed and stiffness is ten times
    /// the speed. For example, 5 gives -5 and 50.
    /// </summary>
    private static GasRegulator.RegulatorSetting Regulator(string name, float position, float speed) => new GasRegulator.RegulatorSetting
    {
        SettingName = name, SelectorPosition = position, ForwardSpeed = speed, RearwardSpeed = -speed, SpringStiffness = speed * 10f,
    };

    [Fact]
    public void AltHandleMustTurnUpBeforeItPullsTheBoltAndReleasesItOnceAtHome()
    {
        GameObject go = Item("gun");
        OpenBoltReceiver gun = go.AddComponent<OpenBoltReceiver>();
        gun.Bolt = Child(go, "bolt").AddComponent<OpenBoltReceiverBolt>();
        gun.Bolt.Point_Bolt_Forward = Point(go, 0f);
        gun.Bolt.Point_Bolt_Rear = Point(go, -0.2f);
        GameObject root = Child(go, "root");
        OpenBoltAltHandle handle = Child(root, "handle").AddComponent<OpenBoltAltHandle>();
        handle.Receiver = gun;
        handle.Bolt = gun.Bolt;
        handle.Point_Fore = Point(go, 0f);
        handle.Point_Rear = Point(go, -0.2f);
        handle.BoltHandleRoot = root.transform;
        handle.BoltHandle = handle.transform;
        go.SetActive(true);
        FVRViveHand hand = Hand();
        handle.BeginInteraction(hand);
        // Each call moves the hand's input position and steps one frame, so every assert below
        // sees the handle's response to a single hand move.
        void HandAt(float x, float y, float z) { hand.Input.Pos = new Vector3(x, y, z); Frames(1); }

        // The handle has not been turned up yet, so the hand moving back to z -0.1 leaves the
        // handle root at z 0.
        HandAt(0.1f, 0.05f, -0.1f);
        Assert.Equal(0f, root.transform.localPosition.z);
        // Raising the hand to y 0.1 turns the handle Up and raises the HandleUp audio event.
        HandAt(0f, 0.1f, 0f);
        Assert.Equal(OpenBoltAltHandle.HandleRot.Up, handle.CurRot);
        Assert.Equal(FirearmAudioEventType.HandleUp, gun.LastAudioEvent);
        // Once the handle is up, pulling to z -0.1 moves the handle root and the bolt together by
        // the same amount.
        HandAt(0f, 0.1f, -0.1f);
        Assert.Equal(-0.1f, root.transform.localPosition.z, 5);
        Assert.Equal(-0.1f, gun.Bolt.transform.localPosition.z, 5);
        // Reaching -0.2, the rear point, sets the Rear state and plays HandleBack. Returning to 0
        // plays HandleForward.
        HandAt(0f, 0.1f, -0.2f);
        Assert.Equal(OpenBoltAltHandle.HandleState.Rear, handle.CurState);
        Assert.Equal(FirearmAudioEventType.HandleBack, gun.LastAudioEvent);
        HandAt(0f, 0.1f, 0f);
        Assert.Equal(FirearmAudioEventType.HandleForward, gun.LastAudioEvent);
        // The bolt is forced to Rear, and the hand then swings down to the side. Turning the
        // handle down plays HandleDown and releases the bolt to Forward.
        gun.Bolt.CurPos = OpenBoltReceiverBolt.BoltPos.Rear;
        HandAt(0.1f, 0f, 0f);
        Assert.Equal(FirearmAudioEventType.HandleDown, gun.LastAudioEvent);
        Assert.Equal(OpenBoltReceiverBolt.BoltPos.Forward, gun.Bolt.CurPos);
        // A second downward move with the handle already down does not release the bolt again, so
        // it stays Rear.
        gun.Bolt.CurPos = OpenBoltReceiverBolt.BoltPos.Rear;
        HandAt(0.1f, 0f, 0f);
        Assert.Equal(OpenBoltReceiverBolt.BoltPos.Rear, gun.Bolt.CurPos);

        // Letting go halfway, at -0.1, makes the handle and bolt return on their own. After one
        // frame both are at -0.07, and ten frames later the root is home at 0 and the bolt is
        // Forward.
        HandAt(0f, 0.1f, 0f);
        HandAt(0f, 0.1f, -0.1f);
        handle.EndInteraction(hand);
        Frames(1);
        Assert.Equal(-0.07f, root.transform.localPosition.z, 4);
        Assert.Equal(-0.07f, gun.Bolt.transform.localPosition.z, 4);
        Frames(10);
        Assert.Equal(0f, root.transform.localPosition.z, 4);
        Assert.Equal(OpenBoltReceiverBolt.BoltPos.Forward, gun.Bolt.CurPos);
    }

    /// <summary>
    /// Builds a gun with the quickbolt component, yawed to 30°. The gun hand holds it and is linked
    /// to a second hand through OtherHand.
    /// </summary>
    private static ClosedBoltWeapon QuickboltGun(out FVRViveHand gunHand, out FVRViveHand otherHand)
    {
        GameObject go = Item("gun");
        // Kinematic, so that physics does not change the gun's rotation between frames; only the
        // test and the components do.
        go.AddComponent<Rigidbody>().isKinematic = true;
        ClosedBoltWeapon gun = go.AddComponent<ClosedBoltWeapon>();
        gun.Bolt = Child(go, "bolt").AddComponent<ClosedBolt>();
        go.AddComponent<ClosedBoltQBFixed>().ClosedBoltWeapon = gun;
        go.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
        go.SetActive(true);
        gunHand = Hand("gunHand");
        otherHand = Hand("otherHand");
        gunHand.OtherHand = otherHand;
        gun.BeginInteraction(gunHand);
        gunHand.ForceSetInteractable(gun);
        return gun;
    }

    /// <summary>The hand turns the gun to a yaw of 60; the gun's yaw after the next frame.</summary>
    private static float YawAfterTurning(ClosedBoltWeapon gun)
    {
        gun.transform.rotation = Quaternion.Euler(0f, 60f, 0f);
        Frames(1);
        return gun.transform.rotation.eulerAngles.y;
    }

    [Fact]
    public void QuickboltingMovesTheHandToTheBoltAndBackWhileTheGunHoldsItsAim()
    {
        ClosedBoltWeapon gun = QuickboltGun(out FVRViveHand gunHand, out FVRViveHand otherHand);
        // Streamlined mode with a shoulder-braced gun: one frame of BY on the other hand starts
        // quickbolting. The gun loses its hand, and the same hand becomes the bolt's and takes the
        // bolt as its interactable.
        gunHand.IsInStreamlinedMode = true;
        gun.m_isShoulderStabilized = true;
        otherHand.Input.BYButtonDown = true;
        Frames(1);
        otherHand.Input.BYButtonDown = false;
        Assert.Null(gun.m_hand);
        Assert.Same(gunHand, gun.Bolt.m_hand);
        Assert.Same(gun.Bolt, gunHand.CurrentInteractable);

        // While the bolt is Rear, the turn to 60 is undone and the yaw stays at 30, so the gun
        // holds its aim.
        gun.Bolt.CurPos = ClosedBolt.BoltPos.Rear;
        Assert.Equal(30f, YawAfterTurning(gun), 3);
        // The bolt going Forward ends quickbolting: the hand goes back to the gun, the bolt is
        // left unheld, and the gun is marked as having seen the trigger up since the grip began.
        gun.Bolt.CurPos = ClosedBolt.BoltPos.Forward;
        Frames(1);
        Assert.Same(gunHand, gun.m_hand);
        Assert.Same(gun, gunHand.CurrentInteractable);
        Assert.Null(gun.Bolt.m_hand);
        Assert.True(gun.m_hasTriggeredUpSinceBegin);

        // Right after the handback, the first turn lands strictly between 30 and 45, so the aim
        // eases toward the hand. Fifteen frames later the turn lands fully on 60.
        Assert.InRange(YawAfterTurning(gun), 30.01f, 45f);
        Frames(15);
        Assert.Equal(60f, YawAfterTurning(gun), 3);
    }

    [Fact]
    public void QuickboltingNeedsABracedGunTakesTheTouchpadAndStopsWhenBothHandsLetGo()
    {
        ClosedBoltWeapon gun = QuickboltGun(out FVRViveHand gunHand, out _);
        // Classic mode relies on the global quickbolting option plus a touchpad press on the right
        // side, at axis x 1.
        GM.Options.QuickbeltOptions.BoltActionModeSetting = QuickbeltOptions.BoltActionMode.Quickbolting;
        gunHand.Input.TouchpadDown = true;
        gunHand.Input.TouchpadAxes = new Vector2(1f, 0f);
        Frames(1);
        // Without shoulder stabilization the press does nothing and the gun keeps the hand.
        // Bracing the gun lets the next frame hand the grip to the bolt.
        Assert.Same(gun, gunHand.CurrentInteractable);

        gun.m_isShoulderStabilized = true;
        Frames(1);
        Assert.Same(gunHand, gun.Bolt.m_hand);

        // Once the bolt's interaction ends, neither part holds a hand, and a turn to 60 is no
        // longer held back.
        gun.Bolt.EndInteraction(gunHand);
        Frames(1);
        Assert.Equal(60f, YawAfterTurning(gun), 3);
    }

    [Fact]
    public void FoldedPartHoldsTheTriggerSafeAndTakesTheGripCollidersAway()
    {
        GameObject go = Item("gun");
        OpenBoltReceiver gun = go.AddComponent<OpenBoltReceiver>();
        gun.Bolt = Child(go, "bolt").AddComponent<OpenBoltReceiverBolt>();
        gun.Trigger = Child(go, "trigger").transform;
        gun.Trigger_ForwardValue = 0.01f;
        GameObject stock = Child(go, "stock");
        Collider stockCollider = stock.AddComponent<Collider>();
        Collider handleCollider = Child(go, "handle").AddComponent<Collider>();
        // The handle and grip get distinct starting layers, 5 and 3, so the test can check that
        // each one is restored later.
        handleCollider.gameObject.layer = 5;
        GameObject grip = Child(go, "grip");
        GameObject gripPart = Child(grip, "gripPart");
        grip.layer = 3;
        FoldedSafety safety = go.AddComponent<FoldedSafety>();
        safety.Gun = gun;
        safety.FoldingPart = stock.AddComponent<MovableObjectPart>();
        safety.CollidersToDisable.Add(handleCollider);
        safety.GameObjectsToNoCol.Add(grip);
        go.SetActive(true);
        // While the folding part is not being handled, a trigger value of 0.7 survives a frame
        // untouched.
        SetField(gun, "m_triggerFloat", 0.7f);
        Frames(1);
        Assert.Equal(0.7f, Field<float>(gun, "m_triggerFloat"));

        FVRViveHand hand = Hand();
        // While the part is held, each frame forces the trigger to 0, clears the trigger-cycle
        // flag, engages the seer and puts the trigger model at its forward value, 0.01. The listed
        // collider is disabled, and the grip and its child are moved to layer 26 along with the
        // handle.
        safety.FoldingPart.BeginInteraction(hand);
        Frames(1);
        SetField(gun, "m_triggerFloat", 0.7f);
        SetField(gun, "m_hasTriggerCycled", true);
        Frames(1);
        Assert.Equal(0f, Field<float>(gun, "m_triggerFloat"));
        Assert.False(Field<bool>(gun, "m_hasTriggerCycled"));
        Assert.True(Field<bool>(gun, "m_isSeerEngaged"));
        Assert.Equal(0.01f, gun.Trigger.localPosition.z);
        Assert.False(handleCollider.enabled);
        Assert.Equal(new[] { 26, 26, 26 }, new[] { handleCollider.gameObject.layer, grip.layer, gripPart.layer });

        // A Closed state restores the collider and each object's own starting layer, including the
        // grip's child, which goes back to 3.
        safety.FoldingPart.State = MovableObjectPart.E_State.Closed;
        Frames(1);
        Assert.True(handleCollider.enabled);
        Assert.Equal(new[] { 5, 3, 3 }, new[] { handleCollider.gameObject.layer, grip.layer, gripPart.layer });

        // With the bolt at Rear, the folding part is forced out of the hand and its collider is
        // disabled. The bolt returning Forward enables the collider again.
        gun.Bolt.CurPos = OpenBoltReceiverBolt.BoltPos.Rear;
        Frames(1);
        Assert.False(safety.FoldingPart.IsHeld);
        Assert.False(stockCollider.enabled);
        gun.Bolt.CurPos = OpenBoltReceiverBolt.BoltPos.Forward;
        Frames(1);
        Assert.True(stockCollider.enabled);
    }

    /// <summary>
    /// Part 0 builds a closed bolt, 1 an open bolt and anything else a handgun slide. Each travels
    /// from z 0 to z -0.1 with forward speed 2 and a stiffness of 1e5.
    /// </summary>
    private static RPMCalculator Calculator(int part, float speedRearward, out GameObject go)
    {
        go = Item("gun");
        RPMCalculator calculator = go.AddComponent<RPMCalculator>();
        GameObject partObject = Child(go, "part");
        Transform forward = Point(go, 0f), rear = Point(go, -0.1f);
        if (part == 0)
        {
            ClosedBolt bolt = calculator.ClosedBolt = partObject.AddComponent<ClosedBolt>();
            (bolt.Point_Bolt_Forward, bolt.Point_Bolt_Rear, bolt.Speed_Rearward, bolt.Speed_Forward, bolt.SpringStiffness) = (forward, rear, speedRearward, 2f, 1e5f);
        }
        else if (part == 1)
        {
            OpenBoltReceiverBolt bolt = calculator.OpenBolt = partObject.AddComponent<OpenBoltReceiverBolt>();
            (bolt.Point_Bolt_Forward, bolt.Point_Bolt_Rear, bolt.BoltSpeed_Rearward, bolt.BoltSpeed_Forward, bolt.BoltSpringStiffness) = (forward, rear, speedRearward, 2f, 1e5f);
        }
        else
        {
            HandgunSlide slide = calculator.HandgunSlide = partObject.AddComponent<HandgunSlide>();
            (slide.Point_Slide_Forward, slide.Point_Slide_Rear, slide.Speed_Rearward, slide.Speed_Forward, slide.SpringStiffness) = (forward, rear, speedRearward, 2f, 1e5f);
        }
        go.SetActive(true);
        return calculator;
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void CalculateTimesBothStrokesOfTheAssignedPart(int part)
    {
        // With rearward speed -2 over 0.1, the rearward stroke is 0.1 / 2 = 0.05 s, or 50 ms, and
        // the stiff spring makes the forward stroke about 50 ms too. A 100 ms cycle gives 60000 /
        // 100 = 600 RPM. The ranges allow the stepped simulation to overshoot by up to 0.6 ms per
        // stroke.
        RPMCalculator calculator = Calculator(part, -2f, out _);
        string log = Console(calculator.Calculate);
        Assert.InRange(calculator.Result_RearwardTimeMS, 50f, 50.6f);
        Assert.InRange(calculator.Result_ForwardTimeMS, 50f, 50.6f);
        Assert.Equal(calculator.Result_RearwardTimeMS + calculator.Result_ForwardTimeMS, calculator.Result_CycleTimeMS, 3);
        Assert.InRange(calculator.Result_RPM, 594f, 600f);
        Assert.Contains($"[RPMCalculator] RPM: {calculator.Result_RPM:F0} | Cycle: {calculator.Result_CycleTimeMS:F2}ms", log);
    }

    [Fact]
    public void CalculateRefusesNoPartTwoPartsOrAForwardRearwardSpeed()
    {
        // A positive rearward speed is rejected before any timing is run.
        RPMCalculator calculator = Calculator(0, 2f, out GameObject go);
        Assert.Contains("Rearward speed should be negative", Console(calculator.Calculate));
        // A second assigned part is rejected, and so is having none. The result RPM stays 0 after
        // a refusal.
        calculator.OpenBolt = Child(go, "open").AddComponent<OpenBoltReceiverBolt>();
        Assert.Contains("More than one component assigned", Console(calculator.Calculate));
        calculator.OpenBolt = null;
        calculator.ClosedBolt = null;
        Assert.Contains("No component assigned", Console(calculator.Calculate));
        Assert.Equal(0f, calculator.Result_RPM);

        // A spring too weak to bring the bolt home within MaxSimSteps is an error too.
        calculator.ClosedBolt = go.transform.GetComponentsInChildren<ClosedBolt>()[0];
        calculator.ClosedBolt.Speed_Rearward = -2f;
        // A stiffness of 1e-5 is far too weak for the bolt to return within the step limit.
        calculator.ClosedBolt.SpringStiffness = 1e-5f;
        Assert.Contains("Hit max steps on forward stroke", Console(calculator.Calculate));
        Assert.Equal(0f, calculator.Result_RPM);
    }

    [Fact]
    public void ReverseCalculateSolvesValuesThatCalculateTurnsBackIntoTheRpm()
    {
        RPMCalculator calculator = Calculator(0, -2f, out _);
        // The solved rearward speed covers the 0.1 travel in 35 ms, giving -0.1 / 0.035, about
        // -2.857. Feeding the three solved values back into Calculate lands within 10 RPM of 600.
        calculator.ReverseCalculate();
        Assert.Equal(-0.1f / 0.035f, calculator.Reverse_Result_SpeedRearward, 3);
        ClosedBolt bolt = calculator.ClosedBolt;
        bolt.Speed_Rearward = calculator.Reverse_Result_SpeedRearward;
        bolt.Speed_Forward = calculator.Reverse_Result_SpeedForward;
        bolt.SpringStiffness = calculator.Reverse_Result_SpringStiffness;
        calculator.Calculate();
        Assert.InRange(calculator.Result_RPM, 590f, 610f);

        float stiffness = calculator.Reverse_Result_SpringStiffness;
        // A target of 6000 RPM cannot be reached. The failure is reported, and the previously
        // solved stiffness is left unchanged rather than overwritten.
        calculator.Reverse_DesiredRPM = 6000f;
        Assert.Contains("Could not solve SpringStiffness", Console(calculator.ReverseCalculate));
        Assert.Equal(stiffness, calculator.Reverse_Result_SpringStiffness);

        // A 3 ms forward stroke at speed 100 beats the 1 ms ideal, but needs a stiffness above the
        // bisection's bracket.
        calculator.Reverse_DesiredSpeedForward = 100f;
        // Works out to 13000 RPM, a cycle of about 4.62 ms. The solver again reports failure and
        // keeps the old stiffness.
        calculator.Reverse_DesiredRPM = 60f * 0.65f / 0.003f;
        Assert.Contains("Could not solve SpringStiffness", Console(calculator.ReverseCalculate));
        Assert.Equal(stiffness, calculator.Reverse_Result_SpringStiffness);
    }
}
