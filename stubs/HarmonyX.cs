// Stand-in for HarmonyX's PatchAll(Type), which the plug-ins call and Lib.Harmony lacks; the
// patching itself is Lib.Harmony's.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
