// Adapter for the served Lib.Harmony package (HarmonyLib): the static call form the plugin uses,
// handed on to Harmony's own PatchAll.
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyCreateAndPatchAll
    {
        extension(Harmony)
        {
            /// <summary>Creates a Harmony instance with the given id and patches every patch class in the assembly.</summary>
            public static Harmony CreateAndPatchAll(Assembly assembly, string id)
            {
                Harmony harmony = new Harmony(id);
                harmony.PatchAll(assembly);
                return harmony;
            }
        }
    }
}
