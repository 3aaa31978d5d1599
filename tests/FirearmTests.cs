/*
 * Tests firing, fire modes, magazine release and several magazine and muzzle add-ons. Simple
 * builds a held-ready gun yawed 90° with one selector mode per argument, placed 30° apart with a
 * burst of 2. Loaded gives a magazine whose round prefab carries a projectile with a muzzle
 * velocity of 350. Held starts an interaction and steps one frame before the hand's input is
 * changed. Shots and ejected cases are counted through Clones, which matches objects by the
 * "(Clone)" suffix that Unity gives to instantiated copies.
 */
using System.Linq;
using FistVR;
using UnityEngine;
using Xunit;
using Mode = FistVR.ClosedBoltWeapon.FireSelectorModeType;

public class FirearmTests : SceneTest
{
    private static SimpleFirearm Simple(bool chamber, params Mode[] modes)
    {
        GameObject go = Item("gun");
        SimpleFirearm gun = go.AddComponent<SimpleFirearm>();
        if (chamber) gun.Chamber = go.AddComponent<FVRFireArmChamber>();
        gun.MuzzlePos = Child(go, "muzzle", 0.3f).transform;
        gun.RoundPos_Ejection = Child(go, "ejection", 0.1f).transform;
        gun.FireSelectorSwitch = Child(go, "selector").transform;
        gun.MagazineReleaseButton = Child(go, "release").transform;
        gun.MagReleasePressed = new Vector3(0f, 0f, -0.01f);
        gun.FireSelector_Modes = modes.Select((m, i) => new SimpleFirearm.SimpleFireSelectorMode { ModeType = m, SelectorPosition = i * 30f, BurstAmount = 2 }).ToArray();
        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        go.SetActive(true);
        return gun;
    }

    private static FVRFireArmMagazine Loaded(int rounds)
    {
        GameObject projectile = new GameObject("Projectile");
        projectile.AddComponent<BallisticProjectile>().MuzzleVelocityBase = 350f;
        GameObject round = new GameObject("Round", typeof(Rigidbody));
        round.AddComponent<FVRFireArmRound>().BallisticProjectilePrefab = projectile;
        FVRFireArmMagazine mag = Mag(rounds);
        mag.RoundPrefab = round;
        return mag;
    }

    private static FVRViveHand Held(FVRFireArm gun)
    {
        FVRViveHand hand = Hand();
        gun.BeginInteraction(hand);
        Frames(1);
        return hand;
    }

    private static GameObject[] Clones(string name) => Engine.Objects.Where(o => o.name == name + "(Clone)").ToArray();

    [Fact]
    public void ShotFiresTheChamberedRoundEjectsItsCaseAndRechambers()
    {
        SimpleFirearm gun = Simple(true, Mode.Single);
        FVRFireArmMagazine mag = Loaded(3);
        // Loading a chambered gun moves one round into the chamber, so a three-round magazine is
        // left holding 2.
        gun.LoadMag(mag);
        Assert.Equal(2, mag.m_numRounds);
        Assert.True(gun.Chamber.IsFull);
        FVRViveHand hand = Held(gun);
        hand.Input.TriggerFloat = 1f;
        hand.Input.TriggerPressed = true;
        Frames(1);

        // Exactly one projectile is spawned, at the muzzle, moving along the muzzle's forward axis
        // at 350.
        BallisticProjectile shot = Clones("Projectile").Single().GetComponent<BallisticProjectile>();
        Assert.Equal(gun.MuzzlePos.position, shot.transform.position);
        Assert.True(Vector3.Distance(gun.MuzzlePos.forward * 350f, shot.m_velocity) < 1e-3f);
        // The spent case appears at the ejection point. Its velocity is right 4, up 2.5 and back
        // 1.2 in the gun's own axes, so the ejection follows the gun's 90° yaw.
        FVRFireArmRound spent = Clones("Round").Single().GetComponent<FVRFireArmRound>();
        Assert.Equal(gun.RoundPos_Ejection.position, spent.transform.position);
        Assert.True(Vector3.Distance(gun.transform.right * 4f + gun.transform.up * 2.5f + gun.transform.forward * -1.2f, spent.RootRigidbody.velocity) < 1e-4f);
        // The next round is stripped from the magazine, leaving 1, and the chamber is full again
        // with a live round.
        Assert.Equal(1, mag.m_numRounds);
        Assert.True(gun.Chamber.IsFull && !gun.Chamber.IsSpent);
    }

    [Theory]
    [InlineData(Mode.Single, 1, 2)]
    [InlineData(Mode.Burst, 2, 3)]
    [InlineData(Mode.FullAuto, 3, 3)]
    [InlineData(Mode.Safe, 0, 0)]
    public void EachFireModeFiresItsShotsPerPull(Mode mode, int shots, int afterSecondPull)
    {
        SimpleFirearm gun = Simple(true, mode);
        FVRFireArmMagazine mag = Loaded(3);
        gun.LoadMag(mag);
        FVRViveHand hand = Held(gun);
        hand.Input.TriggerFloat = 1f;
        // Five frames of held trigger: Single fires 1, Burst fires BurstAmount 2, FullAuto fires
        // all 3 rounds (the chambered one plus 2), and Safe fires none.
        Frames(5);
        Assert.Equal(shots, Clones("Projectile").Length);

        // Dropping to 0.3 resets the trigger, and the pull that follows fires again. Single
        // reaches 2. Burst can add only 1, because only 1 round is left. FullAuto and Safe stay
        // where they were.
        hand.Input.TriggerFloat = 0.3f;
        Frames(1);
        hand.Input.TriggerFloat = 1f;
        Frames(1);
        Assert.Equal(afterSecondPull, Clones("Projectile").Length);
    }

    [Fact]
    public void WithoutAChamberTheGunFiresStraightFromTheMagUntilEmpty()
    {
        // With no chamber, Fire draws straight from the magazine. Because case ejection is off, no
        // Round clone appears, and once the magazine is empty Fire returns false.
        SimpleFirearm gun = Simple(false, Mode.Single);
        gun.DisableCaseEjections = true;
        FVRFireArmMagazine mag = Loaded(1);
        gun.LoadMag(mag);
        Assert.True(gun.Fire());
        Assert.Equal(0, mag.m_numRounds);
        Assert.Single(Clones("Projectile"));
        Assert.Empty(Clones("Round"));
        Assert.False(gun.Fire());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SelectorCyclesToTheNextModeAndWraps(bool streamlined)
    {
        SimpleFirearm gun = Simple(true, Mode.Safe, Mode.Single, Mode.FullAuto);
        FVRViveHand hand = Held(gun);
        hand.IsInStreamlinedMode = streamlined;
        hand.Input.TouchpadAxes = Vector2.left;
        float Click()
        {
            // Both the BY button and the left touchpad are pressed, so the same click works in
            // streamlined and classic modes.
            hand.Input.BYButtonDown = hand.Input.TouchpadDown = true;
            Frames(1);
            hand.Input.BYButtonDown = hand.Input.TouchpadDown = false;
            return gun.FireSelectorSwitch.localEulerAngles.x;
        }

        // The modes sit at 0, 30 and 60. Three clicks step to 30, then 60, and then wrap back to
        // 0.
        Assert.Equal(30f, Click(), 3);
        Assert.Equal(60f, Click(), 3);
        Assert.Equal(0f, Click(), 3);
        // With a single mode a click has nowhere to go, so the switch keeps the hand-set 10°
        // angle.
        gun.FireSelector_Modes = gun.FireSelector_Modes.Take(1).ToArray();
        gun.FireSelectorSwitch.localEulerAngles = new Vector3(10f, 0f, 0f);
        Assert.Equal(10f, Click(), 3);

        // Switching back to Burst mid-pull adds no shots until the trigger resets.
        gun = Simple(true, Mode.Burst, Mode.Single);
        gun.LoadMag(Loaded(8));
        hand = Held(gun);
        hand.IsInStreamlinedMode = streamlined;
        hand.Input.TouchpadAxes = Vector2.left;
        hand.Input.TriggerFloat = 1f;
        Frames(5);
        Click();
        Click();
        Frames(5);
        Assert.Equal(2, Clones("Projectile").Length);
        hand.Input.TriggerFloat = 0.3f;
        Frames(1);
        hand.Input.TriggerFloat = 1f;
        Frames(5);
        Assert.Equal(4, Clones("Projectile").Length);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MagReleaseEjectsTheMagAndShowsTheButtonPressedWhileHeld(bool streamlined)
    {
        SimpleFirearm gun = Simple(true, Mode.Single);
        gun.LoadMag(Loaded(3));
        FVRViveHand hand = Held(gun);
        hand.IsInStreamlinedMode = streamlined;
        hand.Input.TouchpadAxes = Vector2.down;
        // A touchpad press toward the bottom (classic) or AX (streamlined) ejects the magazine in
        // the same frame.
        hand.Input.AXButtonDown = hand.Input.AXButtonPressed = hand.Input.TouchpadDown = hand.Input.TouchpadPressed = true;
        Frames(1);
        Assert.Null(gun.Magazine);
        // While the button is still held, the button model sits at MagReleasePressed, z -0.01. Two
        // frames after letting go it is back at 0.
        hand.Input.AXButtonDown = hand.Input.TouchpadDown = false;
        Frames(1);
        Assert.Equal(-0.01f, gun.MagazineReleaseButton.localPosition.z);
        hand.Input.AXButtonPressed = hand.Input.TouchpadPressed = false;
        Frames(2);
        Assert.Equal(0f, gun.MagazineReleaseButton.localPosition.z);

        // The button's model is optional: a gun without one still releases its mag.
        gun.MagazineReleaseButton = null;
        gun.LoadMag(Loaded(3));
        hand.Input.AXButtonDown = hand.Input.TouchpadDown = true;
        Frames(1);
        Assert.Null(gun.Magazine);
    }

    [Fact]
    public void MagInTheSecondarySlotActsAsTheStockUntilAHandTakesIt()
    {
        GameObject go = Item("gun");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        gun.SecondaryMagazineSlots = new[] { new FVRFireArm.SecondaryMagazineSlot() };
        MagazineStock stock = go.AddComponent<MagazineStock>();
        stock.Weapon = gun;
        stock.Point_Stock = Point(go, -0.3f);
        stock.ObjectsToDisableWhenStocked = new[] { Child(go, "cover") };
        go.SetActive(true);
        FVRFireArmMagazine mag = Mag(5);
        // A magazine in the secondary slot turns the stock point into the gun's stock and hides
        // the cover object after one frame.
        gun.SecondaryMagazineSlots[0].Magazine = mag;
        Frames(1);
        Assert.Same(stock.Point_Stock, gun.StockPos);
        Assert.True(gun.HasActiveShoulderStock);
        Assert.False(stock.ObjectsToDisableWhenStocked[0].activeSelf);

        // Once a hand takes the magazine, the slot, the stock position and the shoulder-stock flag
        // are all cleared and the cover is shown again.
        mag.BeginInteraction(Hand());
        Frames(1);
        Assert.Null(gun.SecondaryMagazineSlots[0].Magazine);
        Assert.Null(gun.StockPos);
        Assert.False(gun.HasActiveShoulderStock);
        Assert.True(stock.ObjectsToDisableWhenStocked[0].activeSelf);
    }

    [Fact]
    public void EmptyMagUsesTheEmptyProfileAndGetsItsOwnBackWhenLoaded()
    {
        GameObject go = Item("mag");
        FVRFireArmMagazine mag = go.AddComponent<FVRFireArmMagazine>();
        FVRFirearmMagazineAudioSet own = mag.ProfileOverride = new FVRFirearmMagazineAudioSet();
        AdvanceMagazineAudioProfile audio = go.AddComponent<AdvanceMagazineAudioProfile>();
        audio.EmptyProfile = new FVRFirearmMagazineAudioSet();
        go.SetActive(true);
        // With no rounds, the magazine gets the empty profile and has UsesOverrideInOut set.
        Frames(1);
        Assert.Same(audio.EmptyProfile, mag.ProfileOverride);
        Assert.True(mag.UsesOverrideInOut);

        // Loading a single round puts back the magazine's own profile and clears the flag. With no
        // empty profile assigned, an empty magazine keeps its own.
        mag.m_numRounds = 1;
        Frames(1);
        Assert.Same(own, mag.ProfileOverride);
        Assert.False(mag.UsesOverrideInOut);
        audio.EmptyProfile = null;
        mag.m_numRounds = 0;
        Frames(1);
        Assert.Same(own, mag.ProfileOverride);
    }

    [Fact]
    public void PartsKickOnTheirOwnGunsShotAndEaseBackToRest()
    {
        GameObject go = Item("gun");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        PartRecoilImpulse recoil = Child(go, "recoil").AddComponent<PartRecoilImpulse>();
        Transform hammer = Child(go, "hammer").transform, bolt = Child(go, "bolt").transform;
        recoil.Parts.Add(new PartRecoilImpulse.RecoilPart { Piece = hammer });
        recoil.Parts.Add(new PartRecoilImpulse.RecoilPart { Piece = bolt, Mode = PartRecoilImpulse.ImpulseMode.Translation, Axis = PartRecoilImpulse.ImpulseAxis.Z, Range = new Vector2(0f, -0.04f), ImpulseStrength = 0.5f });
        go.SetActive(true);
        // The hammer entry sets only Piece, so it uses the entry's defaults. The asserts show
        // those defaults as a 45° kick on x.
        Frames(1);

        // Both parts jump at once on their gun's shot. The bolt moves half of its -0.04 range
        // because its strength is 0.5.
        GM.CurrentSceneSettings.OnShotFired(gun);
        Assert.Equal(45f, hammer.localEulerAngles.x, 3);
        Assert.Equal(-0.02f, bolt.localPosition.z, 5);
        // The parts ease back: the hammer is halfway, at 22.5, after five frames and home after
        // ten, while the bolt is back at 0 after five.
        Frames(5);
        Assert.Equal(22.5f, hammer.localEulerAngles.x, 2);
        Assert.Equal(0f, bolt.localPosition.z, 5);
        Frames(5);
        Assert.Equal(0f, hammer.localEulerAngles.x, 2);

        // A shot from a different gun does not move the parts.
        GM.CurrentSceneSettings.OnShotFired(Item("other").AddComponent<FVRFireArm>());
        Assert.Equal(0f, hammer.localEulerAngles.x, 2);
    }

    [Fact]
    public void MuzzleToggleSwapsTheGunsMuzzleAndMovesTheDevice()
    {
        GameObject go = Item("gun");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        InteractiveMuzzleStateToggler toggle = Child(go, "toggle").AddComponent<InteractiveMuzzleStateToggler>();
        toggle.TargetMuzzleDamping = FVRFireArmMechanicalAccuracyClass.Suppressed;
        toggle.MovingObject = Child(go, "can").transform;
        toggle.OnLocalPosition = new Vector3(0f, 0f, 0.1f);
        toggle.OnLocalRotation = new Vector3(0f, 0f, 90f);
        toggle.AudEvent_On = new AudioEvent();
        go.SetActive(true);

        // One click applies the suppressed state to both the default and the current muzzle, sets
        // the damping and plays the On sound.
        toggle.SimpleInteraction(Hand());
        Assert.Equal(FVRFireArm.MuzzleState.Suppressed, gun.DefaultMuzzleState);
        Assert.Equal(FVRFireArmMechanicalAccuracyClass.Suppressed, gun.DefaultMuzzleDamping);
        Assert.Equal(FVRFireArm.MuzzleState.Suppressed, gun.CurrentMuzzleState);
        Assert.Same(toggle.AudEvent_On, gun.LastHandlingAudio);
        // Each frame lasts 0.125 s. The device is halfway, at z 0.05, after the first frame and
        // fully in place after the second, so the full move takes 0.25 s.
        Frames(1, 0.125f);
        Assert.Equal(0.05f, toggle.MovingObject.localPosition.z, 5);
        Frames(1, 0.125f);
        Assert.Equal(0.1f, toggle.MovingObject.localPosition.z, 5);
        Assert.Equal(90f, toggle.MovingObject.localEulerAngles.z, 3);

        // A second click undoes the first: after 0.25 s the muzzle is back to None and the device
        // is at its starting position and rotation.
        toggle.SimpleInteraction(Hand());
        Frames(2, 0.125f);
        Assert.Equal(FVRFireArm.MuzzleState.None, gun.CurrentMuzzleState);
        Assert.Equal(0f, toggle.MovingObject.localPosition.z, 5);
        Assert.Equal(0f, toggle.MovingObject.localEulerAngles.z, 3);
    }

    [Fact]
    public void MatchingMagMovesTheMountAndEjectPointsOntoTheOverrides()
    {
        GameObject go = Item("gun");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        gun.MagazineType = FireArmMagazineType.mTypeA;
        gun.MagazineMountPos = Point(go, -0.05f);
        gun.MagazineEjectPos = Point(go, -0.1f);
        SecondaryMagPos secondary = go.AddComponent<SecondaryMagPos>();
        secondary.FireArm = gun;
        secondary.TriggerWell = go.AddComponent<FVRFireArmReloadTriggerWell>();
        secondary.MountPos = Point(go, 0.05f);
        secondary.EjectPos = Point(go, 0.1f);
        // The gun sits at x 1, so the world-position asserts below would fail if the overrides
        // were copied as local values.
        go.transform.position = new Vector3(1f, 0f, 0f);
        go.SetActive(true);
        Frames(1);

        gun.LoadMag(Mag(1, FireArmMagazineType.mTypeA));
        // A matching magazine has no effect after two frames. On the third frame the mount and
        // eject points move onto the override points.
        Frames(2);
        Assert.Equal(-0.05f, gun.MagazineMountPos.localPosition.z, 5);
        Frames(1);
        Assert.Equal(secondary.MountPos.position, gun.MagazineMountPos.position);
        Assert.Equal(secondary.EjectPos.position, gun.MagazineEjectPos.position);

        // A non-matching type B magazine leaves both points at their own positions.
        gun.LoadMag(Mag(1, FireArmMagazineType.mTypeB));
        Frames(3);
        Assert.Equal(-0.05f, gun.MagazineMountPos.localPosition.z, 5);
        Assert.Equal(-0.1f, gun.MagazineEjectPos.localPosition.z, 5);

        // A type override on the trigger well makes the type B magazine count as a match.
        // Disabling the component restores the original mount point at once, with no frame in
        // between.
        secondary.TriggerWell.UsesTypeOverride = true;
        secondary.TriggerWell.TypeOverride = FireArmMagazineType.mTypeB;
        gun.LoadMag(Mag(1, FireArmMagazineType.mTypeB));
        Frames(3);
        Assert.Equal(0.05f, gun.MagazineMountPos.localPosition.z, 5);
        secondary.enabled = false;
        Assert.Equal(-0.05f, gun.MagazineMountPos.localPosition.z, 5);
    }
}
