/*
 * Sets up the mod when the game loads it: it starts PLib, fills a cache of reflected navigation
 * fields, registers the options screen, loads the kit icon and applies Harmony patches. Most
 * patches are applied by hand inside their own try blocks, so a method missing from the game skips
 * only that patch. CrashShield adds finalizers that turn NullReferenceExceptions thrown by chosen
 * game methods into normal returns. Its precondition finalizer also sets the failing chore
 * context's success field to false.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Database;
using HarmonyLib;
using FetchAreaStates = GameStateMachine<FetchAreaChore.States, FetchAreaChore.StatesInstance, FetchAreaChore>;

namespace SuperRover
{
    // --- SHARED REFLECTION CACHE ---
    public static class ReflectCache
    {
        /// <summary>
        /// Every member starts null and is filled by Init. Any lookup that finds nothing leaves its
        /// member null, so readers must check before use.
        /// </summary>
        public static FieldInfo fNavigator;
        public static FieldInfo fTransitionDriver;
        public static FieldInfo fOnAnimComplete;
        public static FieldInfo fTransition;
        public static FieldInfo fStart;
        public static FieldInfo fEnd;
        public static FieldInfo fX;
        public static FieldInfo fY;
        public static FieldInfo fIsComplete;
        public static MethodInfo mOnAnimComplete;
        public static FieldInfo fOverrideLayers;
        public static MethodInfo mGetStatus;

        /// <summary>
        /// Each group catches its own exceptions, so an error in the first still lets the second
        /// run. An error partway through a group leaves that group's later members null.
        /// </summary>
        public static void Init()
        {
            // Group 1: Core Fields
            try {
                fNavigator = typeof(Navigator).GetField("transitionDriver", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                fTransitionDriver = typeof(Navigator).GetField("transitionDriver", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                fOnAnimComplete = typeof(KAnimControllerBase).GetField("onAnimComplete", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Resolves the public GetStatus overload that takes one KPrefabID.
                mGetStatus = typeof(AccessControl).GetMethod("GetStatus", new Type[] { typeof(KPrefabID) });
            } catch (Exception e) { Debug.LogWarning("[SuperRover] ReflectCache Group1 Init Error: " + e.Message); }

            // Group 2: Transition Internals
            try {
                // Looked up again locally, so this group does not depend on the first group having
                // finished.
                var fTD = typeof(Navigator).GetField("transitionDriver", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (fTD != null) {
                    // The driver's type comes from the field, so its members are found without
                    // naming that type in code.
                    Type tdType = fTD.FieldType;
                    if (tdType != null) {
                        fTransition = tdType.GetField("transition", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        fIsComplete = tdType.GetField("isComplete", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        mOnAnimComplete = tdType.GetMethod("OnAnimComplete", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        fOverrideLayers = tdType.GetField("overrideLayers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                        if (fTransition != null) {
                            Type transType = fTransition.FieldType;
                            if (transType != null) {
                                // GetField with only a name finds public members alone, so
                                // non-public transition fields stay null.
                                fStart = transType.GetField("start");
                                fEnd = transType.GetField("end");
                                fX = transType.GetField("x");
                                fY = transType.GetField("y");
                            }
                        }
                    }
                }
            } catch (Exception e) { Debug.LogWarning("[SuperRover] ReflectCache Group2 Init Error: " + e.Message); }
        }
    }

    public class SuperRoverMod : KMod.UserMod2
    {
        public static Harmony harmony;

        /// <summary>
        /// The first block shares one try: an error there is logged and skips the remaining setup
        /// calls in that block. The patching below runs either way, and harmony is assigned before
        /// anything that can throw.
        /// </summary>
        public override void OnLoad(Harmony harmonyInstance)
        {
            try
            {
                harmony = harmonyInstance;
                base.OnLoad(harmonyInstance);
                // PLib must be initialised before its options registration below.
                PeterHan.PLib.Core.PUtil.InitLibrary(false);

                ReflectCache.Init();
                // Registers Config with PLib's options screen, which Config.Fresh later reads.
                new PeterHan.PLib.Options.POptions().RegisterOptions(this, typeof(Config));

                Debug.Log("[SuperRover] Mod Loading (B82, 2026-10-13).");
                AssetLoader.LoadCustomSprite();
                Db_Initialize_Diagnostic_Patch.OnLoad();
            }
            catch (Exception e)
            {
                Debug.LogError($"[SuperRover] CRITICAL MOD LOADING ERROR: {e.Message}\n{e.StackTrace}");
            }

            // Def.GetUISprite patch
            Def_GetUISprite_Patch.SafeManualPatch(harmony);
            
            try {
                // ComplexRecipe.GetUIIcon patch
                var m = typeof(ComplexRecipe).GetMethod("GetUIIcon", BindingFlags.Instance | BindingFlags.Public);
                if (m != null) {
                    harmony.Patch(m, prefix: new HarmonyMethod(typeof(ComplexRecipe_GetUIIcon_Patch), "Prefix"));
                }
            } catch (Exception) { }

             // --- UNIVERSAL CRASH SHIELDS ---
            CrashShield.BulkShield(harmony);
            CrashShield.Protect(harmony, typeof(AccessControl), "GetStatus");
            CrashShield.ProtectPreconditions(harmony);
            CrashShield.Protect(harmony, typeof(SeedProducer), "CropPicked");
            CrashShield.Protect(harmony, typeof(ClusterTelescope.ClusterTelescopeIdentifyMeteorWorkable), "OnWorkableEvent");
            CrashShield.Protect(harmony, typeof(AccessControl), "GetStatus");
            
            try {
                // The telescope workable is a nested type looked up by name, public or not, and
                // shielded only if found.
                var telescope = typeof(ClusterTelescope).GetNestedType("ClusterTelescopeWorkable", BindingFlags.Public | BindingFlags.NonPublic);
                if (telescope != null) {
                    CrashShield.Protect(harmony, telescope, "OnWorkableEvent");
                }
            } catch (Exception) { }
            
            // Shield ignores a null TargetMethod result, so a missing lambda adds no patch.
            CrashShield.Shield(harmony, FetchAreaChore_States_Lambda_Patch.TargetMethod());

            TryPatchFaceGraph(harmony);
            
            // --- CLUSTER TRAVEL NULLREF FIXES ---
            try {
                TryManualPatch(harmony, typeof(NavTeleporter), "IsEntitled", typeof(NavTeleporter_IsEntitled_Patch), "Postfix");
                
                // Each target comes from the patch class's own TargetMethod and is patched only
                // when non-null. All three share one try, so an exception stops the ones after it.
                var reqLaunch = Clustercraft_RequestLaunch_Patch.TargetMethod();
                if (reqLaunch != null) harmony.Patch(reqLaunch, postfix: new HarmonyMethod(typeof(Clustercraft_RequestLaunch_Patch), "Postfix"));

                var evalCond = RequireAssignedPilot_EvaluateCondition_Patch.TargetMethod();
                if (evalCond != null) harmony.Patch(evalCond, postfix: new HarmonyMethod(typeof(RequireAssignedPilot_EvaluateCondition_Patch), "Postfix"));
            } catch (Exception) { }

            TransitionLayer_CrashShield.RegisterAll(harmony);
        }

        /// <summary>
        /// Patches the named method with a static method of patchClass, as a prefix or postfix
        /// depending on that method's name. Any other name applies nothing. With several overloads
        /// GetMethod throws, and the empty catch leaves the target unpatched.
        /// </summary>
        private static void TryManualPatch(Harmony harmony, Type targetType, string methodName, Type patchClass, string patchMethodName)
        {
            try {
                if (targetType == null) return;

                var method = targetType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                if (method != null) {
                    var patch = patchClass.GetMethod(patchMethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    if (patch != null) {
                        if (patchMethodName == "Prefix") harmony.Patch(method, prefix: new HarmonyMethod(patch));
                        else if (patchMethodName == "Postfix") harmony.Patch(method, postfix: new HarmonyMethod(patch));
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Same as TryManualPatch, but it walks every method with the matching name so each
        /// overload is patched, and patched counts them. One failing Patch call ends the loop for
        /// the remaining overloads.
        /// </summary>
        private static void TryManualPatch_SignatureAgnostic(Harmony harmony, Type targetType, string methodName, Type patchClass, string patchMethodName)
        {
            try 
            {
                if (targetType == null) return;
                int patched = 0;
                foreach (var method in targetType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (method.Name == methodName)
                    {
                        var patch = patchClass.GetMethod(patchMethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                        if (patch != null)
                        {
                            if (patchMethodName == "Prefix") harmony.Patch(method, prefix: new HarmonyMethod(patch));
                            else if (patchMethodName == "Postfix") harmony.Patch(method, postfix: new HarmonyMethod(patch));
                            patched++;
                        }
                    }
                }
            } 
            catch { }
        }

        private void TryPatchFaceGraph(Harmony harmony)
        {
            try 
            {
                // Tries FaceGraph at the top level first, then inside a FaceGraph namespace, both
                // in the game's Assembly-CSharp, and shields ApplyShape on whichever resolves.
                Type t = Type.GetType("FaceGraph, Assembly-CSharp") ?? Type.GetType("FaceGraph.FaceGraph, Assembly-CSharp");
                if (t != null) 
                {
                    CrashShield.Protect(harmony, t, "ApplyShape");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Starts empty when the class loads; as a HashSet it ignores duplicate IDs.
        /// </summary>
        public static HashSet<string> CustomRecipeIDs = new HashSet<string>();
    }

    // --- UNIVERSAL CRASH SHIELD ---
    public static class CrashShield
    {
        /// <summary>
        /// Harmony finalizer: returning null discards a NullReferenceException, so the patched
        /// method returns normally with whatever result was set, or the default if none. Any other
        /// exception is returned and rethrown unchanged.
        /// </summary>
        public static Exception NREFinalizer(Exception __exception)
        {
            if (__exception is NullReferenceException)
            {
                string stack = __exception.StackTrace;
                if (stack != null && stack.Contains("CanPreemptCB")) {
                    // Known transient crash
                } 
                return null; // Swallow NREs to prevent game-wide crashes
            }
            return __exception;
        }
        
        /// <summary>
        /// A null method or a failing Patch call is ignored, so callers can pass lookups that may
        /// have failed.
        /// </summary>
        public static void Shield(Harmony harmony, MethodBase method)
        {
            if (method == null) return;
            try {
                harmony.Patch(method, finalizer: new HarmonyMethod(typeof(CrashShield), "NREFinalizer"));
            } catch (Exception) { }
        }

        /// <summary>
        /// Resolves the method by name across public, private, static and instance members and
        /// passes it to Shield. A null type does nothing.
        /// </summary>
        public static void Protect(Harmony harmony, Type type, string methodName)
        {
            if (type == null) return;
            var m = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            Shield(harmony, m);
        }

        /// <summary>
        /// Scans every type in the assembly that defines Chore and shields each one whose GetMethod
        /// finds a CanPreemptCB. patched counts them.
        /// </summary>
        public static void BulkShield(Harmony harmony)
        {
            int patched = 0;
            var baseAssembly = typeof(Chore).Assembly;
            foreach (var type in baseAssembly.GetTypes())
            {
                var m = type.GetMethod("CanPreemptCB", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
                if (m != null) {
                    Shield(harmony, m);
                    patched++;
                }
            }
        }

        /// <summary>
        /// Walks Chore to Precondition to Context by nested-type name and stops quietly if either
        /// level is missing. It then attaches PreconditionFinalizer to the DoPreconditions instance
        /// method.
        /// </summary>
        public static void ProtectPreconditions(Harmony harmony)
        {
            try {
                var preconType = typeof(Chore).GetNestedType("Precondition", BindingFlags.Public | BindingFlags.NonPublic);
                
                if (preconType != null)
                {
                    preconType = preconType.GetNestedType("Context", BindingFlags.Public | BindingFlags.NonPublic);
                }

                if (preconType != null)
                {
                    var method = preconType.GetMethod("DoPreconditions", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (method != null)
                    {
                        harmony.Patch(method, finalizer: new HarmonyMethod(typeof(CrashShield), "PreconditionFinalizer"));
                    }
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// Resolved once, on the first swallowed exception. fResolved stays true even when neither
        /// field name matched, so later calls skip the lookup and only return null.
        /// </summary>
        private static FieldInfo fSuccess;
        private static bool fResolved = false;

        /// <summary>
        /// Only NullReferenceExceptions are swallowed, and those not passing through CanPreemptCB
        /// are logged first. The context's success or isSuccess field is then set to false before
        /// the method returns normally.
        /// </summary>
        public static Exception PreconditionFinalizer(Exception __exception, ref Chore.Precondition.Context __instance)
        {
            if (__exception is NullReferenceException)
            {
                string stack = __exception.StackTrace;
                if (stack == null || !stack.Contains("CanPreemptCB"))
                {
                    // Unexpected NRE — log it instead of silently hiding unrelated crashes
                    Debug.LogWarning($"[SuperRover] CrashShield PreconditionFinalizer swallowed an UNEXPECTED NRE: {__exception}");
                }

                try {
                    if (!fResolved) {
                        var ctxType = typeof(Chore.Precondition.Context);
                        fSuccess = ctxType.GetField("success", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                ?? ctxType.GetField("isSuccess", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        fResolved = true;
                    }
                    if (fSuccess != null) {
                        // box so the field write reaches the struct
                        object boxed = __instance;
                        fSuccess.SetValue(boxed, false);
                        // Unboxing the changed copy back into the ref parameter writes it into the
                        // caller's Context.
                        __instance = (Chore.Precondition.Context)boxed;
                    }
                } catch (Exception) { }

                // Returning null ends the exception, so DoPreconditions returns to its caller as
                // if it had completed.
                return null;
            }
            return __exception;
        }
    }
}
