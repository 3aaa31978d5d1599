/*
 * Plugin entry point. On Awake it stores the plugin's logger in a static field, applies the
 * Harmony patches found in this assembly, and registers the assembly's own folder with OtherLoader
 * for direct loading under the same identifier.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using OtherLoader;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Melvelin.QuaraRen
{
    [BepInPlugin("Melvelin.QuaraRen", "QuaraRen", "1.0.0")]
    [BepInDependency("h3vr.otherloader", "1.3.0")]
    [BepInProcess("h3vr.exe")]
    [Description("Built with MeatKit")]
    public class QuaraRenPlugin : BaseUnityPlugin
    {
        internal static ManualLogSource Logger;

        private static readonly string BasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        private void Awake()
        {
            Logger = base.Logger;
            LoadAssets();
        }

        private void LoadAssets()
        {
            Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), "Melvelin.QuaraRen");
            OtherLoader.OtherLoader.RegisterDirectLoad(BasePath, "Melvelin.QuaraRen", "", "", "quararen_ammo", "");
        }
    }
}
