/*
 * Checks that mod scripts attached without the objects they depend on print a console warning and
 * leave the item unchanged. A gun item gets each script with a required part left out, is
 * activated and run one frame while console output is captured, and the test then matches each
 * warning and checks which scripts disabled themselves. A second item checks that a muzzle toggler
 * without its other parts ignores an interaction.
 */
using FistVR;
using UnityEngine;
using Xunit;

public class MissingPartsTests : SceneTest
{
    [Fact]
    public void ScriptsMissingTheirPartsWarnAndChangeNothing()
    {
        GameObject go = Item("gun");
        FVRFireArm gun = go.AddComponent<FVRFireArm>();
        go.AddComponent<InvertClosedBolt>();
        BoltReleaseChargingHandle release = go.AddComponent<BoltReleaseChargingHandle>();
        AdvanceMagazineAudioProfile audio = go.AddComponent<AdvanceMagazineAudioProfile>();
        GasRegulator regulator = go.AddComponent<GasRegulator>();
        regulator.BoltObject = Child(go, "bolt");
        // The bolt child has neither bolt component, so this speed of 5 has nothing to be applied
        // to.
        regulator.Settings = new[] { new GasRegulator.RegulatorSetting { ForwardSpeed = 5f } };
        GameObject mount = Child(go, "stand");
        DecorativeStandAttachment stand = mount.AddComponent<DecorativeStandAttachment>();
        stand.Attachment = mount.AddComponent<FVRFireArmAttachment>();
        stand.StandRigidbody = mount.AddComponent<Rigidbody>();
        // Activation comes only after every field is assigned, so the scripts' startup checks see
        // the configured references.
        string log = Console(() => { go.SetActive(true); Frames(1); });

        Assert.Contains("[InvertClosedBolt] No ClosedBolt component found", log);
        Assert.Contains("[BoltReleaseChargingHandle] Weapon or Handle reference is missing.", log);
        Assert.False(release.enabled);
        Assert.Contains("[AdvanceMagazineAudioProfile] No FVRFireArmMagazine found", log);
        Assert.False(audio.enabled);
        Assert.Contains("[GasRegulator] BoltObject has no OpenBoltReceiverBolt or ClosedBolt component.", log);
        // A new Rigidbody is not kinematic, so false means the stand never changed it.
        Assert.False(stand.StandRigidbody.isKinematic);

        GameObject loose = Item("loose");
        InteractiveMuzzleStateToggler toggle = loose.AddComponent<InteractiveMuzzleStateToggler>();
        toggle.MovingObject = Child(loose, "can").transform;
        toggle.OnLocalPosition = Vector3.one;
        loose.SetActive(true);
        toggle.SimpleInteraction(Hand());
        // Several frames give any movement toward OnLocalPosition time to happen before the
        // position is checked.
        Frames(5);
        Assert.Equal(Vector3.zero, toggle.MovingObject.localPosition);
    }
}
