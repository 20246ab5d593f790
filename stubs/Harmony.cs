// Stand-in for HarmonyX's HarmonyLib API in the form SearchMod calls it (a Patch with a prefix
// and a postfix). It hands the patching on to Lib.Harmony, so the patches are really applied.
extern alias LibHarmony;

using System.Reflection;
using Real = LibHarmony::HarmonyLib;

namespace HarmonyLib
{
    /// <summary>A patch method: a prefix or a postfix.</summary>
    public class HarmonyMethod
    {
        public HarmonyMethod(MethodInfo method)
        {
            Method = method;
        }

        public MethodInfo Method { get; }
    }

    /// <summary>One patcher, named by its id.</summary>
    public class Harmony
    {
        private readonly Real.Harmony _harmony;

        public Harmony(string id)
        {
            _harmony = new Real.Harmony(id);
        }

        public MethodInfo Patch(MethodBase original, HarmonyMethod prefix = null, HarmonyMethod postfix = null)
        {
            return _harmony.Patch(original, ToReal(prefix), ToReal(postfix));
        }

        private static Real.HarmonyMethod ToReal(HarmonyMethod method)
        {
            return method == null ? null : new Real.HarmonyMethod(method.Method);
        }
    }
}
