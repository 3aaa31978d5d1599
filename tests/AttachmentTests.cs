/*
 * Drives attachment scripts through scenes built with SceneTest helpers. Each fact creates
 * GameObjects, wires the component's fields, activates the object, steps frames and then checks
 * transforms, rigidbody flags, renderer properties, played sounds or drawn gizmos. Fields are set
 * before SetActive(true), because several assertions made right after activation expect setup to
 * have run by then. The third argument of Child becomes the child's local z, as the watch and
 * strap checks show, and several expected values are built from those offsets.
 * AudioSource.PlayedAtPoint and Gizmos.Drawn are static lists that the facts read by count and
 * order.
 */
using System.Linq;
using FistVR;
using Sellelia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AttachmentTests : SceneTest
{
    [Fact]
    public void TrailFadesWhiteAlongTheCurve()
    {
        GameObject go = Item("trail");
        // The curve falls linearly from 1 to 0, so every alpha key reading 0.5 after these frames
        // means the fade has reached the curve's midpoint, while the colour keys stay white.
        go.AddComponent<TrailFade>().FadeCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        go.SetActive(true);
        Frames(25);
        Gradient gradient = go.GetComponent<TrailRenderer>().colorGradient;
        Assert.All(gradient.alphaKeys, k => Assert.Equal(0.5f, k.alpha, 3));
        Assert.All(gradient.colorKeys, k => Assert.Equal(Color.white, k.color));
    }

    [Fact]
    public void DieFaceUpPlaysTheEffectOncePerCooldown()
    {
        GameObject go = Item("die");
        DiceFaceDetector die = go.AddComponent<DiceFaceDetector>();
        die.faceOneMarker = Child(go, "one").transform;
        ParticleSystem effect = die.effect = go.AddComponent<ParticleSystem>();
        go.SetActive(true);
        // The die effect plays the first time face one is up. The second argument to Frames adds
        // time: at 2.5 and 3.5 there is still one play, and the second play comes at 5.0, so
        // repeats wait for a cooldown.
        Frames(1, 2.5f);
        Assert.Equal(1, effect.playCount);
        Frames(1, 1f);
        Assert.Equal(1, effect.playCount);
        Frames(1, 1.5f);
        Assert.Equal(2, effect.playCount);

        // Turning the marker 90° about x means face one is no longer up, so no play is expected.
        // After the marker is turned back, a null effect must also produce no play and must not
        // throw.
        die.faceOneMarker.localEulerAngles = new Vector3(90f, 0f, 0f);
        Frames(1, 3f);
        Assert.Equal(2, effect.playCount);
        die.faceOneMarker.localEulerAngles = Vector3.zero;
        die.effect = null;
        Frames(1, 3f);
        Assert.Equal(2, effect.playCount);
    }

    [Fact]
    public void StandMovesTheGunsBalanceAndPutsItBackWhenDisabled()
    {
        GameObject go = Item("gun");
        Rigidbody gunBody = go.AddComponent<Rigidbody>();
        gunBody.centerOfMass = new Vector3(0f, 0f, 0.1f);
        go.AddComponent<FVRPhysicalObject>();
        GameObject mount = Child(go, "stand", 0.2f);
        DecorativeStandAttachment stand = mount.AddComponent<DecorativeStandAttachment>();
        stand.Attachment = mount.AddComponent<FVRFireArmAttachment>();
        stand.StandRigidbody = mount.AddComponent<Rigidbody>();
        stand.BalancePoint = Child(mount, "balance", 0.05f).transform;
        go.transform.position = new Vector3(1f, 2f, 3f);
        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        go.SetActive(true);
        // The mount sits at local z 0.2 and the balance point at 0.05 from it, so the expected
        // centre of mass is 0.25 in gun space. The world position and the 90° yaw given to the gun
        // must not change this value.
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, 0.25f), gunBody.centerOfMass) < 1e-5f);
        Assert.True(stand.StandRigidbody.isKinematic);

        // Disabling the stand must restore the gun's original 0.1 centre of mass at once, with no
        // frame stepped, and must make the stand body non-kinematic again.
        stand.enabled = false;
        Assert.Equal(new Vector3(0f, 0f, 0.1f), gunBody.centerOfMass);
        Assert.False(stand.StandRigidbody.isKinematic);
    }

    [Fact]
    public void CompassReadsTheTargetsHeading()
    {
        GameObject go = Item("compass");
        SimpleCompass compass = go.AddComponent<SimpleCompass>();
        compass.Target = Child(go, "target").transform;
        compass.CompassText = go.AddComponent<Text>();
        compass.CompassImage = (RectTransform)new GameObject("arrow", typeof(RectTransform)).transform;
        go.SetActive(true);
        string Heading(float yaw)
        {
            compass.Target.rotation = Quaternion.Euler(0f, yaw, 0f);
            Frames(1);
            return compass.CompassText.text + " " + Mathf.RoundToInt(compass.CompassImage.localEulerAngles.z);
        }

        // Each reading is the label plus the rounded z of the arrow image, and the arrow's z
        // equals the target's yaw. A yaw of 350 still reads N, so headings just short of a full
        // turn fall under north.
        Assert.Equal("E 90° 90", Heading(90f));
        Assert.Equal("S 180° 180", Heading(180f));
        Assert.Equal("N 350° 350", Heading(350f));
    }

    [Fact]
    public void LatchIsWeightlessAndFollowsTheGunsKinematicState()
    {
        GameObject go = Item("gun");
        Rigidbody gunBody = go.AddComponent<Rigidbody>();
        gunBody.isKinematic = true;
        go.AddComponent<FVRPhysicalObject>();
        GameObject latch = Child(go, "latch");
        latch.AddComponent<PhysicalLatchDecor>();
        // This Rigidbody is never added by the test, so adding PhysicalLatchDecor is expected to
        // bring one with it. The useGravity=false set next must be overridden on activation.
        Rigidbody latchBody = latch.GetComponent<Rigidbody>();
        latchBody.useGravity = false;
        go.SetActive(true);
        Assert.Equal(0.0001f, latchBody.mass);
        Assert.True(latchBody.useGravity);
        // The latch's kinematic flag is expected to copy the gun's flag on each stepped frame, not
        // only at activation.
        Frames(1);
        Assert.True(latchBody.isKinematic);
        gunBody.isKinematic = false;
        Frames(1);
        Assert.False(latchBody.isKinematic);
    }

    [Fact]
    public void RedDotFlickersAroundTheCurrentIllumination()
    {
        GameObject go = Item("sight");
        ReflexSightController sight = go.AddComponent<ReflexSightController>();
        Renderer reticle = Child(go, "reticle").AddComponent<Renderer>();
        sight.ReflexSightRenderers.Add(reticle);
        sight.ReticleIlluminations.AddRange(new[] { 2f, 4f });
        FlickerRedDot flicker = go.AddComponent<FlickerRedDot>();
        flicker.UseRandomNoise = false;
        flicker.FlickerSpeed = 3f;
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_Color", 7f);
        reticle.SetPropertyBlock(block);
        go.SetActive(true);
        float Intensity() { reticle.GetPropertyBlock(block); return block.GetFloat("_ReticleIntensity"); }

        Frames(1, 0.3f);
        // The expected intensity is illumination × Lerp(0.5, 1, (sin(speed·t)+1)/2). With
        // FlickerSpeed 3 and t 0.3, the sine argument is 0.9. The _Color value of 7 set earlier
        // must survive, so the script keeps the other entries of the property block.
        Assert.Equal(2f * Mathf.Lerp(0.5f, 1f, (Mathf.Sin(0.9f) + 1f) / 2f), Intensity(), 4);
        Assert.Equal(7f, block.GetFloat("_Color"));
        // Index 5 is beyond the two illuminations, and the expected base is 4, the last entry.
        // Time has built up to 0.6 by now, so the sine argument is 1.8.
        sight.ReticleIlluminationIndex = 5;
        Frames(1, 0.3f);
        Assert.Equal(4f * Mathf.Lerp(0.5f, 1f, (Mathf.Sin(1.8f) + 1f) / 2f), Intensity(), 4);

        sight.ReticleIlluminationIndex = 0;
        flicker.UseRandomNoise = true;
        // With random noise the factor stays in 0.5..1, so an illumination of 2 gives an intensity
        // between 1 and 2 on every sampled frame.
        for (int i = 0; i < 20; i++)
        {
            Frames(1, 0.037f);
            Assert.InRange(Intensity(), 1f, 2f);
        }
    }

    [Fact]
    public void LaserKnobAndObjectFollowTheSettingWithOneSoundPerChange()
    {
        GameObject go = Item("laser");
        AdvanceLaserSightComponent laser = go.AddComponent<AdvanceLaserSightComponent>();
        laser.Settings.AddRange(Enumerable.Range(0, 3).Select(_ => new LaserLightAttachment.LaserLightSetting()));
        laser.CustomRotationAngles = new System.Collections.Generic.List<float> { 0f, 45f, 90f };
        laser.GameObjectEnableFlags = new[] { false, true, true };
        laser.KnobMesh = Child(go, "knob").transform;
        laser.ControlledGameObject = Child(go, "beam");
        laser.ControlledGameObject.SetActive(false);
        laser.SettingSwapSound = new AudioEvent { Clips = { new AudioClip() } };
        laser.SettingsIndex = 1;
        go.transform.position = new Vector3(1f, 2f, 3f);
        go.SetActive(true);
        // Setting 1 maps to 45° on the knob and to the enabled flag true. The Single check expects
        // exactly one swap sound, played at the item's position, and relies on the list starting
        // empty.
        Frames(2);
        Assert.Equal(45f, laser.KnobMesh.localEulerAngles.y, 3);
        Assert.True(laser.ControlledGameObject.activeSelf);
        var played = Assert.Single(AudioSource.PlayedAtPoint);
        Assert.Same(laser.SettingSwapSound.Clips[0], played.Clip);
        Assert.Equal(go.transform.position, played.Position);

        laser.SettingsIndex = 0;
        Frames(2);
        Assert.Equal(0f, laser.KnobMesh.localEulerAngles.y, 3);
        Assert.False(laser.ControlledGameObject.activeSelf);
        Assert.Equal(2, AudioSource.PlayedAtPoint.Count);

        // With only two angles for three settings, the change to index 1 leaves the knob at 0° and
        // plays no sound, so the count stays at 2.
        laser.CustomRotationAngles.RemoveAt(2);
        laser.SettingsIndex = 1;
        Frames(1);
        Assert.Equal(0f, laser.KnobMesh.localEulerAngles.y, 3);
        Assert.Equal(2, AudioSource.PlayedAtPoint.Count);
    }

    [Fact]
    public void QuickbeltSlotShrinksAnItemAndRestoresItOnTheWayOut()
    {
        GameObject slotObject = Item("slot");
        FVRQuickBeltSlot slot = slotObject.AddComponent<FVRQuickBeltSlot>();
        QBScaler scaler = slotObject.AddComponent<QBScaler>();
        GameObject gun = Item("gun");
        gun.AddComponent<Rigidbody>();
        FVRPhysicalObject item = gun.AddComponent<FVRPhysicalObject>();
        Rigidbody strap = Child(gun, "strap", 0.1f).AddComponent<Rigidbody>();
        slotObject.SetActive(true);
        gun.SetActive(true);

        slot.CurObject = item;
        Frames(1);
        // While the gun sits in the slot it is expected at half scale, with its child strap body
        // kinematic and its root body left non-kinematic.
        Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), gun.transform.localScale);
        Assert.True(strap.isKinematic);
        Assert.False(item.RootRigidbody.isKinematic);
        strap.transform.localPosition = new Vector3(0f, 0.3f, 0f);
        strap.transform.localRotation = Quaternion.Euler(0f, 0f, 30f);
        // The strap is moved and rotated while the gun is in the slot. Taking the gun out must put
        // the strap back to its starting pose at z 0.1 with no rotation, restore full scale and
        // free the strap body.
        slot.CurObject = null;
        Frames(1);
        Assert.Equal(Vector3.one, gun.transform.localScale);
        Assert.Equal(new Vector3(0f, 0f, 0.1f), strap.transform.localPosition);
        Assert.Equal(0f, strap.transform.localEulerAngles.z, 3);
        Assert.False(strap.isKinematic);

        slot.CurObject = item;
        Frames(1);
        // Disabling the scaler while an item is still held must undo the scaling and the strap's
        // kinematic state at once, with no frame stepped.
        scaler.enabled = false;
        Assert.Equal(Vector3.one, gun.transform.localScale);
        Assert.False(strap.isKinematic);
    }

    [Fact]
    public void WatchSnapsToTheOtherWristAndComesOffThroughItsGrabPoint()
    {
        FVRViveHand left = Hand("left"), right = Hand("right");
        right.transform.position = new Vector3(0.5f, 0f, 0f);
        GM.CurrentMovementManager.Hands = new[] { left, right };
        GameObject go = Item("watch");
        WristAttaching wrist = go.AddComponent<WristAttaching>();
        wrist.mainRig = go.AddComponent<Rigidbody>();
        wrist.mainCol = go.AddComponent<Collider>();
        wrist.mainObj = go.AddComponent<FVRPhysicalObject>();
        wrist.phys = Child(go, "phys");
        (wrist.posLeft, wrist.posRight, wrist.posMiddle, wrist.WatchGeo) = (Child(go, "l", 0.01f), Child(go, "r", 0.02f), Child(go, "m", 0.03f), Child(go, "geo"));
        wrist.grabInterface = Child(go, "grab").AddComponent<FVRInteractiveObject>();
        wrist.grabInterface.gameObject.SetActive(false);
        go.SetActive(true);

        wrist.mainObj.BeginInteraction(left);
        // The watch is released at 0.45, near the right hand at 0.5. It then snaps to that hand
        // and follows it to 0.6, with its geometry moved to posRight's z of 0.02, its body
        // kinematic, its collider and phys object off, and the grab point shown.
        go.transform.position = new Vector3(0.45f, 0f, 0f);
        Frames(1);
        wrist.mainObj.EndInteraction(left);
        right.transform.position = new Vector3(0.6f, 0f, 0f);
        Frames(1);
        Assert.Equal(right.transform.position, go.transform.position);
        Assert.Equal(0.02f, wrist.WatchGeo.transform.localPosition.z);
        Assert.True(wrist.mainRig.isKinematic);
        Assert.False(wrist.mainCol.enabled || wrist.phys.activeSelf);
        Assert.True(wrist.grabInterface.gameObject.activeSelf);

        // Grabbing through the grab point must hand the main object to the same hand and restore
        // physics. Released at x 3, far from the right hand, the watch stays where it is, moves
        // its geometry to posMiddle's z of 0.03 and is no longer kinematic.
        wrist.grabInterface.BeginInteraction(left);
        Frames(1);
        Assert.Same(left, wrist.mainObj.m_hand);
        Assert.Same(wrist.mainObj, left.CurrentInteractable);
        Assert.False(wrist.grabInterface.gameObject.activeSelf);
        Assert.True(wrist.phys.activeSelf && wrist.mainCol.enabled);
        go.transform.position = new Vector3(3f, 0f, 0f);
        Frames(1);
        wrist.mainObj.EndInteraction(left);
        Frames(1);
        Assert.Equal(new Vector3(3f, 0f, 0f), go.transform.position);
        Assert.Equal(0.03f, wrist.WatchGeo.transform.localPosition.z);
        Assert.False(wrist.mainRig.isKinematic);

        // The first three gizmos must be the left, right and middle markers in that order. There
        // must also be a wire sphere at the geometry and a red sphere at the right hand's
        // position.
        Engine.DrawGizmos();
        Assert.Equal(new[] { wrist.posLeft, wrist.posRight, wrist.posMiddle }.Select(p => p.transform.position), Gizmos.Drawn.Take(3).Select(d => d.At));
        Assert.Contains(Gizmos.Drawn, d => d.Shape == "WireSphere" && d.At == wrist.WatchGeo.transform.position);
        Assert.Contains(Gizmos.Drawn, d => d.Shape == "Sphere" && d.At == right.transform.position && d.Color.Equals(Color.red));
    }
}
