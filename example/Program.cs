// The host's part, on the stand-ins: the mod loader loads the plugin, then one SimpleFirearm spawns
// as its prefab would and a hand holds its trigger down for a few frames.
using System;
using System.Linq;
using FistVR;
using Melvelin.QuaraRen;
using UnityEngine;

// Adding the plugin to an active object runs its Awake and OnEnable at once, so what it sets up is
// in place before the loop reads DirectLoads.
new GameObject("BepInEx_Manager").AddComponent<QuaraRenPlugin>();
foreach (OtherLoader.OtherLoader.DirectLoad load in OtherLoader.OtherLoader.DirectLoads)
{
    Console.WriteLine($"OtherLoader direct load {load.Guid} from {load.Folder}: {string.Join(", ", load.Bundles)}");
}

GameObject projectile = new GameObject("Projectile");
projectile.AddComponent<BallisticProjectile>().MuzzleVelocityBase = 350f;
// The Rigidbody is added by the constructor before FVRFireArmRound, so the round's Awake finds it
// as RootRigidbody.
GameObject round = new GameObject("Round", typeof(Rigidbody));
round.AddComponent<FVRFireArmRound>().BallisticProjectilePrefab = projectile;

GameObject gunObject = new GameObject("SimpleFirearm");
// The gun stays inactive while it is wired, so SimpleFirearm's Awake and OnEnable wait for
// SetActive(true) and see MuzzlePos, Chamber and the mode already set.
gunObject.SetActive(false);
SimpleFirearm gun = gunObject.AddComponent<SimpleFirearm>();
GameObject muzzle = new GameObject("Muzzle");
muzzle.transform.SetParent(gunObject.transform, false);
muzzle.transform.localPosition = new Vector3(0f, 0f, 0.3f);
gun.MuzzlePos = muzzle.transform;
gun.Chamber = gunObject.AddComponent<FVRFireArmChamber>();
gun.FireSelector_Modes = new[] { new SimpleFirearm.SimpleFireSelectorMode { ModeType = ClosedBoltWeapon.FireSelectorModeType.FullAuto } };
gunObject.SetActive(true);

FVRFireArmMagazine mag = new GameObject("Magazine").AddComponent<FVRFireArmMagazine>();
mag.m_numRounds = 10;
mag.RoundPrefab = round;
gun.LoadMag(mag);

FVRViveHand hand = new GameObject("Hand").AddComponent<FVRViveHand>();
gun.BeginInteraction(hand);
// A first frame with the trigger up, which the base UpdateInteraction needs to set
// m_hasTriggeredUpSinceBegin again after BeginInteraction cleared it.
Engine.Step(0.02f);
hand.Input.TriggerPressed = true;
hand.Input.TriggerFloat = 1f;
for (int i = 0; i < 4; i++) Engine.Step(0.02f);

// Instantiate appends "(Clone)" to each copy's name, so this picks out the fired projectiles and
// skips the prefab itself.
BallisticProjectile[] shots = Engine.Objects.Where(o => o.name == "Projectile(Clone)").Select(o => o.GetComponent<BallisticProjectile>()).ToArray();
Console.WriteLine($"Shots fired: {shots.Length}, each at {shots.FirstOrDefault()?.m_velocity} from the muzzle at {muzzle.transform.position}");
Console.WriteLine($"Rounds left: {mag.m_numRounds} in the magazine, chamber {(gun.Chamber.IsFull ? "loaded" : "empty")}");
