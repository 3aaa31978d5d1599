using System;
using System.IO;
using System.Reflection;
using FistVR;
using UnityEngine;
using Xunit;

// The engine's scene is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's part: a fresh scene per test, items assembled inactive and then activated, frames stepped.</summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
        Engine.Reset();
        GM.CurrentSceneSettings = new FVRSceneSettings();
        GM.CurrentMovementManager = new FVRMovementManager();
        GM.Options = new GameOptions();
        OtherLoader.OtherLoader.DirectLoads.Clear();
    }

    protected static GameObject Item(string name = "item")
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    protected static GameObject Child(GameObject parent, string name = "part", float z = 0f)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(0f, 0f, z);
        return go;
    }

    protected static Transform Point(GameObject parent, float z) => Child(parent, "point", z).transform;

    protected static FVRViveHand Hand(string name = "hand")
    {
        FVRViveHand hand = new GameObject(name).AddComponent<FVRViveHand>();
        hand.PalmTransform = hand.transform;
        return hand;
    }

    protected static FVRFireArmMagazine Mag(int rounds, FireArmMagazineType type = FireArmMagazineType.mNone)
    {
        FVRFireArmMagazine mag = new GameObject("mag").AddComponent<FVRFireArmMagazine>();
        mag.m_numRounds = rounds;
        mag.MagazineType = type;
        return mag;
    }

    /// <summary>A private field of the game's type, read or written as the scripts do by reflection.</summary>
    protected static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    protected static void SetField(object o, string name, object value) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

    protected static void Frames(int count, float dt = 0.02f)
    {
        for (int i = 0; i < count; i++) Engine.Step(dt);
    }

    /// <summary>What the code wrote to the console while the action ran.</summary>
    protected static string Console(Action action)
    {
        TextWriter old = System.Console.Out;
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        try { action(); }
        finally { System.Console.SetOut(old); }
        return log.ToString();
    }
}
