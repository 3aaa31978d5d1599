/*
 * Loads the plugin once and checks its logger name, that Harmony patching starts from its
 * asset-loading method, and that exactly one bundle load is registered for its own folder.
 */
using System.IO;
using System.Text;
using HarmonyLib;
using Melvelin.QuaraRen;
using UnityEngine;
using Xunit;

public class PluginTests : SceneTest
{
    [Fact]
    public void LoadingThePluginPatchesAndRegistersTheAmmoBundle()
    {
        MemoryStream harmonyLog = new MemoryStream();
        // Harmony writes its debug log through FileLog, so the test captures it in memory and
        // resets both settings right after.
        FileLog.LogWriter = new StreamWriter(harmonyLog) { AutoFlush = true };
        Harmony.DEBUG = true;
        new GameObject("BepInEx_Manager").AddComponent<QuaraRenPlugin>();
        Harmony.DEBUG = false;
        FileLog.LogWriter = null;

        Assert.Equal("QuaraRen", QuaraRenPlugin.Logger.SourceName);
        string log = Encoding.UTF8.GetString(harmonyLog.ToArray());
        Assert.Contains("Harmony id=Melvelin.QuaraRen", log);
        Assert.Contains("Started from System.Void Melvelin.QuaraRen.QuaraRenPlugin::LoadAssets()", log);
        OtherLoader.OtherLoader.DirectLoad load = Assert.Single(OtherLoader.OtherLoader.DirectLoads);
        string folder = Path.GetDirectoryName(typeof(QuaraRenPlugin).Assembly.Location);
        Assert.Equal("Melvelin.QuaraRen", load.Guid);
        Assert.Equal(folder, load.Folder);
        Assert.Equal(new[] { Path.Combine(folder, "quararen_ammo") }, load.Bundles);
    }
}
