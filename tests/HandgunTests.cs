/*
 * Tests handgun add-ons built on a shared Handgun helper, which creates a handgun with a slide
 * whose forward point is at z 0. Each test adds a single component, activates the object and then
 * drives it through magazine loads, clicks, slide positions or hand contact. Slide releases are
 * counted through the slide's FiringImpulses.
 */
using BepInEx.Plugin.AdditionalEvents;
using FistVR;
using UnityEngine;
using Xunit;

public class HandgunTests : SceneTest
{
    private static Handgun Handgun(out GameObject go)
    {
        go = Item("handgun");
        Handgun gun = go.AddComponent<Handgun>();
        gun.Slide = Child(go, "slide").AddComponent<HandgunSlide>();
        gun.Slide.Point_Slide_Forward = Point(go, 0f);
        return gun;
    }

    [Fact]
    public void LoadedMagReleasesALockedSlideOncePerMag()
    {
        Handgun gun = Handgun(out GameObject go);
        go.AddComponent<AutoReleaseOnMagLoad>();
        gun.Slide.CurPos = HandgunSlide.SlidePos.Locked;
        go.SetActive(true);
        FVRFireArmMagazine mag = Mag(2);
        // A locked slide gets one firing impulse once a loaded magazine goes in. Three frames
        // still count only 1, so the impulse is not repeated every frame.
        gun.LoadMag(mag);
        Frames(3);
        Assert.Equal(1, gun.Slide.FiringImpulses);

        // Emptying the magazine and then refilling it adds one impulse. Ejecting it and loading it
        // again adds another, bringing the count to 3.
        mag.m_numRounds = 0;
        Frames(1);
        mag.m_numRounds = 2;
        Frames(1);
        gun.EjectMag();
        Frames(1);
        gun.LoadMag(mag);
        Frames(1);
        Assert.Equal(3, gun.Slide.FiringImpulses);

        // With the slide already Forward, reloading gives no impulse.
        gun.Slide.CurPos = HandgunSlide.SlidePos.Forward;
        gun.EjectMag();
        Frames(1);
        gun.LoadMag(mag);
        Frames(1);
        Assert.Equal(3, gun.Slide.FiringImpulses);
    }

    [Fact]
    public void ExternalSafetyTogglesTheSafetyAndMovesTheSwitch()
    {
        Handgun gun = Handgun(out GameObject go);
        HandgunExternalSafety safety = Child(go, "safety").AddComponent<HandgunExternalSafety>();
        safety.Weapon = gun;
        safety.SafetySwitch = Child(go, "switch").transform;
        safety.InterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
        safety.Axis = FVRPhysicalObject.Axis.Y;
        safety.SafetyOnPosition = 40f;
        safety.SafetyOffPosition = 10f;
        gun.IsSafetyEngaged = true;
        go.SetActive(true);
        // On activation the switch is placed at the engaged position, 40° on y, with no click
        // needed.
        Assert.Equal(40f, safety.SafetySwitch.localEulerAngles.y, 3);

        // Each click flips the handgun's safety and turns the switch between 10 and 40.
        safety.SimpleInteraction(Hand());
        Assert.False(gun.IsSafetyEngaged);
        Assert.Equal(10f, safety.SafetySwitch.localEulerAngles.y, 3);
        safety.SimpleInteraction(Hand());
        Assert.True(gun.IsSafetyEngaged);
        Assert.Equal(40f, safety.SafetySwitch.localEulerAngles.y, 3);
    }

    [Theory]
    [InlineData(-1f)]
    [InlineData(1f)]
    public void SlideStopsAtTheNoMagLimitOnlyWithoutAMag(float rearward)
    {
        Handgun gun = Handgun(out GameObject go);
        // Runs with the rear point behind (-1) and in front (1) of the forward point, so the limit
        // must work in both directions along z.
        gun.Slide.Point_Slide_Rear = Point(go, 0.1f * rearward);
        HandgunSlideSafety stop = go.AddComponent<HandgunSlideSafety>();
        stop.Slide = gun.Slide;
        stop.Handgun = gun;
        stop.Point_Slide_NoMagLimit = Point(go, 0.03f * rearward);
        go.SetActive(true);

        // With no magazine, a slide pushed to 0.08 is held back to the limit at 0.03. Both the
        // transform and the slide's cached current z are clamped.
        gun.Slide.transform.localPosition = new Vector3(0f, 0f, 0.08f * rearward);
        Frames(1);
        Assert.Equal(0.03f * rearward, gun.Slide.transform.localPosition.z, 5);
        Assert.Equal(0.03f * rearward, Field<float>(gun.Slide, "m_slideZ_current"), 5);

        // With a magazine loaded, the same push to 0.08 is left alone.
        gun.LoadMag(Mag(1));
        gun.Slide.transform.localPosition = new Vector3(0f, 0f, 0.08f * rearward);
        Frames(1);
        Assert.Equal(0.08f * rearward, gun.Slide.transform.localPosition.z, 5);
    }

    [Fact]
    public void SlideControlClickAppliesTheNextSettingAndShowsItsName()
    {
        Handgun gun = Handgun(out GameObject go);
        HandgunSlideControl control = Child(go, "control").AddComponent<HandgunSlideControl>();
        control.Handgun = gun;
        control.Slide = gun.Slide;
        control.Settings = new[] { SlideSetting("Soft", 0f, 4f), SlideSetting("Hard", 0.01f, 9f) };
        control.ControlGeo = Child(go, "geo").transform;
        control.AudEvent_Switch = new AudioEvent();
        control.TextRoot = Child(go, "text");
        control.TextField = control.TextRoot.AddComponent<TextMesh>();
        go.SetActive(true);
        // On activation the first setting, Soft, is applied: forward 4, rearward -4, held 2 and
        // stiffness 40.
        Assert.Equal(new[] { 4f, -4f, 2f, 40f }, SlideValues(gun.Slide));

        // A click moves to Hard, applying 9, -9, 4.5 and 90, and shifts the control geometry to x
        // 0.01. It also plays the switch sound and shows the setting name.
        control.SimpleInteraction(Hand());
        Assert.Equal(new[] { 9f, -9f, 4.5f, 90f }, SlideValues(gun.Slide));
        Assert.Equal(0.01f, control.ControlGeo.localPosition.x, 5);
        Assert.Same(control.AudEvent_Switch, gun.LastHandlingAudio);
        Assert.Equal("Hard", control.TextField.text);
        // The label is still visible after 1.9 s but hidden by 2.1 s.
        Frames(1, 1.9f);
        Assert.True(control.TextRoot.activeSelf);
        Frames(1, 0.2f);
        Assert.False(control.TextRoot.activeSelf);

        // A click on the last setting wraps around to the first one.
        control.SimpleInteraction(Hand());
        Assert.Equal(4f, gun.Slide.Speed_Forward);
        Assert.Equal("Soft", control.TextField.text);
    }

    /// <summary>
    /// Builds a setting from one speed: rearward is the negated speed, held speed is half of it and
    /// stiffness is ten times it.
    /// </summary>
    private static HandgunSlideControl.SlideControlSetting SlideSetting(string name, float position, float speed) => new HandgunSlideControl.SlideControlSetting
    {
        SettingName = name, SelectorPosition = position, ForwardSpeed = speed, RearwardSpeed = -speed, HeldSpeed = speed / 2f, SpringStiffness = speed * 10f,
    };

    private static float[] SlideValues(HandgunSlide s) => new[] { s.Speed_Forward, s.Speed_Rearward, s.Speed_Held, s.SpringStiffness };

    [Theory]
    [InlineData(-0.1f, 40f)]
    [InlineData(0.1f, 320f)]
    public void ChargingHandleTurnsTowardTheHoldingHandsSide(float handX, float turnedZ)
    {
        Handgun gun = Handgun(out GameObject go);
        GameObject handleObject = Child(go, "handle");
        handleObject.AddComponent<Collider>();
        PistolSlideChargingHandle handle = handleObject.AddComponent<PistolSlideChargingHandle>();
        handle.RotatingPart = Child(handleObject, "rotating").transform;
        handle.RotatingPartLeftEulers = new Vector3(0f, 0f, 40f);
        handle.RotatingPartRightEulers = new Vector3(0f, 0f, -40f);
        go.SetActive(true);
        FVRViveHand hand = Hand();
        hand.transform.position = new Vector3(handX, 0f, 0f);

        // A trigger message is sent to the handle with the hand's collider so that it knows which
        // hand is near. A hand at x -0.1 selects the left angles, 40°, and a hand at x 0.1 selects
        // the right angles, -40°, which reads back as 320.
        handleObject.SendMessage("OnTriggerEnter", hand.gameObject.AddComponent<Collider>());
        gun.Slide.BeginInteraction(hand);
        // The handle turns over several frames. After one frame it is halfway, at 20 or 340, and
        // after two more it reaches the full angle.
        Frames(1);
        Assert.Equal(turnedZ > 180f ? 340f : 20f, handle.RotatingPart.localEulerAngles.z, 2);
        Frames(2);
        Assert.Equal(turnedZ, handle.RotatingPart.localEulerAngles.z, 2);

        // Once the slide is let go, the part turns back to 0 within two frames.
        gun.Slide.EndInteraction(hand);
        Frames(2);
        Assert.Equal(0f, handle.RotatingPart.localEulerAngles.z, 2);
    }
}
