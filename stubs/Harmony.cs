// Stand-in for HarmonyX's HarmonyLib API in the form SearchMod calls it (a Patch with six
// arguments). It hands the patching on to Lib.Harmony, so the patches are really applied.
extern alias LibHarmony;

using System.Reflection;
using Real = LibHarmony::HarmonyLib;

namespace HarmonyLib
{
    /// <summary>A patch method: a prefix, postfix, transpiler or finalizer.</summary>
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

        /// <summary>
        /// Lib.Harmony has no IL manipulators, so that argument is not handed on; SearchMod
        /// passes none.
        /// </summary>
        public MethodInfo Patch(MethodBase original, HarmonyMethod prefix = null, HarmonyMethod postfix = null,
            HarmonyMethod transpiler = null, HarmonyMethod finalizer = null, HarmonyMethod ilmanipulator = null)
        {
            return _harmony.Patch(original, ToReal(prefix), ToReal(postfix), ToReal(transpiler), ToReal(finalizer));
        }

        private static Real.HarmonyMethod ToReal(HarmonyMethod method)
        {
            return method == null ? null : new Real.HarmonyMethod(method.Method);
        }
    }
}
