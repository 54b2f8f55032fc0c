/*
 * Keeps scout rovers (navigators tagged ScoutRover or ScoutBot) moving on duplicant routes and
 * recovers them when transitions stall. On spawn, rovers get the Robot tag, a Traits component,
 * the minion nav grid and abilities, a RoverTransitionRecovery component holding watchdog state,
 * and a teleport transition layer. The abilities' Refresh is replaced for rovers so door access is
 * keyed by their prefab tag and the Robot tag. A tick postfix uses the recovery component to
 * finish stuck teleports and strip blocking layers from tube transitions. Finalizers swallow
 * chosen exceptions from transition layers, grooming, ranching and artwork when a rover is
 * involved.
 */
using System;
using UnityEngine;
using System.Reflection;
using HarmonyLib;

namespace SuperRover
{
    // Custom MonoBehaviour to handle tunnel deadlocks
    public class RoverTransitionRecovery : KMonoBehaviour
    {
        /// <summary>
        /// Ticks counted toward the stall threshold for the current target cell; the watchdog adds
        /// 10 per batch and resets it when the target changes or recovery fires.
        /// </summary>
        public int stallTicks = 0;
        /// <summary>
        /// Counts SimEveryTick calls between watchdog batches; it climbs to 10 and is reset to 0
        /// when a batch runs.
        /// </summary>
        public int tickCounter = 0;
        /// <summary>
        /// Seconds left before the pending animation completion is delivered; reduced by 0.166 per
        /// batch while both pending fields are set.
        /// </summary>
        public float pendingTimer = 0f;
        /// <summary>
        /// Animation whose completion is waiting to be delivered; Invalid means nothing is pending.
        /// </summary>
        public HashedString pendingAnim = HashedString.Invalid;
        public KAnimControllerBase pendingController = null;
        public bool isManeuver = false;
        /// <summary>
        /// Last target cell seen by the watchdog; -1 means none yet, so the first observed target
        /// resets the stall count.
        /// </summary>
        public int lastDestX = -1;
        public int lastDestY = -1;
    }

    // Initializing NavGrid & AI states
    [HarmonyPatch(typeof(Navigator), "OnSpawn")]
    public class Navigator_OnSpawn_NavGridSwap_Patch
    {
        /// <summary>
        /// Converts a rover's navigator to duplicant-style navigation. The Robot tag and a Traits
        /// component are added only if absent. If the minion grid lookup fails or throws, the
        /// method returns before the grid name or abilities are touched, so abilities are not
        /// swapped without the grid they belong to.
        /// </summary>
        public static void Postfix(Navigator __instance)
        {
            try
            {
                if (__instance == null) return;
                KPrefabID kPrefabID = __instance.GetComponent<KPrefabID>();
                if (kPrefabID == null) return;

                if (!kPrefabID.HasTag("ScoutRover") && !kPrefabID.HasTag("ScoutBot")) return;

                if (!kPrefabID.HasTag(GameTags.Robot))
                {
                    kPrefabID.AddTag(GameTags.Robot);
                }

                if (__instance.GetComponent<Klei.AI.Traits>() == null)
                {
                    __instance.gameObject.AddComponent<Klei.AI.Traits>();
                }

                NavGrid minionNavGrid = null;
                try
                {
                    minionNavGrid = Pathfinding.Instance.GetNavGrid("MinionNavGrid");
                }
                catch (Exception) { }

                if (minionNavGrid == null) return;

                // NavGrid is an auto-property, so its value is written through the backing field;
                // nothing is written if that field is not found.
                FieldInfo fiNavGrid = typeof(Navigator).GetField("<NavGrid>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fiNavGrid != null) fiNavGrid.SetValue(__instance, minionNavGrid);

                FieldInfo fiNavGridName = typeof(Navigator).GetField("NavGridName", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (fiNavGridName != null) fiNavGridName.SetValue(__instance, "MinionNavGrid");

                try
                {
                    FieldInfo fiAbilities = typeof(Navigator).GetField("abilities", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                    if (fiAbilities != null)
                    {
                        Type minionAbilitiesType = typeof(MinionPathFinderAbilities);
                        object newAbilities = null;
                        try
                        {
                            // The constructor taking a Navigator is preferred; if it is missing or
                            // throws, the parameterless constructor is tried, and if both fail the
                            // existing abilities are kept.
                            ConstructorInfo ctor = minionAbilitiesType.GetConstructor(new Type[] { typeof(Navigator) });
                            if (ctor != null) newAbilities = ctor.Invoke(new object[] { __instance });
                        }
                        catch { }
                        
                        if (newAbilities == null)
                        {
                            try { newAbilities = Activator.CreateInstance(minionAbilitiesType); } catch { }
                        }

                        if (newAbilities != null)
                        {
                            fiAbilities.SetValue(__instance, newAbilities);
                        }
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }
    }

    [HarmonyPatch(typeof(Navigator), "OnSpawn")]
    public class Navigator_OnSpawn_RecoveryInit_Patch
    {
        /// <summary>
        /// Attaches one RoverTransitionRecovery per rover; the existing-component check keeps a
        /// repeated spawn from adding a second. Without this component the tick watchdog returns at
        /// once.
        /// </summary>
        public static void Postfix(Navigator __instance)
        {
            if (__instance == null || __instance.gameObject == null) return;
            KPrefabID kPrefabID = __instance.GetComponent<KPrefabID>();
            if (kPrefabID != null)
            {
                if (kPrefabID.HasTag("ScoutRover") || kPrefabID.HasTag("ScoutBot"))
                {
                    if (__instance.GetComponent<RoverTransitionRecovery>() == null)
                    {
                        __instance.gameObject.AddComponent<RoverTransitionRecovery>();
                    }
                }
            }
        }
    }

    // Simulation Frame Deadlock Auto-Recovery Watchdog (Batched every 10 ticks)
    [HarmonyPatch(typeof(Navigator), "SimEveryTick")]
    public class Navigator_Recovery_Patch
    {
        /// <summary>
        /// Runs after every navigator sim tick but does work only on every tenth call, and only for
        /// objects carrying RoverTransitionRecovery. Each batch first delivers any delayed
        /// animation completion, then reads the active transition's start and end nav types and
        /// target cell through cached reflection, returning at the first missing link. Teleport
        /// transitions are forced to complete after the stall threshold; tube transitions have
        /// their non-tube override layers ended and removed. All exceptions are swallowed here.
        /// </summary>
        public static void Postfix(Navigator __instance)
        {
            try
            {
                if (__instance == null || __instance.gameObject == null) return;
                RoverTransitionRecovery recovery = __instance.GetComponent<RoverTransitionRecovery>();
                if (recovery == null) return;

                recovery.tickCounter++;
                // Example: calls 1 to 9 leave tickCounter at 1 to 9 and return; the 10th call
                // brings it to 10, resets it to 0 and runs the batch.
                if (recovery.tickCounter < 10) return;
                recovery.tickCounter = 0;

                KPrefabID kPrefabID = __instance.GetComponent<KPrefabID>();
                if (kPrefabID == null || (!kPrefabID.HasTag("ScoutRover") && !kPrefabID.HasTag("ScoutBot"))) return;

                // Delayed animation completion callback
                bool skipTeleportStall = false;
                if (recovery.pendingAnim != HashedString.Invalid && recovery.pendingController != null)
                {
                    recovery.pendingTimer -= 0.166f; // simulation deltaTime (10 ticks * 1/60s)
                    // Example: a pendingTimer of 0.5 reads 0.334, 0.168 and 0.002 after three
                    // batches, so the completion is delivered on the fourth.
                    if (recovery.pendingTimer <= 0f)
                    {
                        HashedString anim = recovery.pendingAnim;
                        KAnimControllerBase controller = recovery.pendingController;
                        // Both pending fields are cleared before the callback runs, so a callback
                        // that throws is not retried on every later batch, and one that sets a new
                        // pending animation keeps it.
                        recovery.pendingAnim = HashedString.Invalid;
                        recovery.pendingController = null;

                        if (ReflectCache.fOnAnimComplete != null)
                        {
                            // The controller's completion delegate is read from the cached field
                            // and invoked with the animation name; a null delegate is skipped, and
                            // the event hash is triggered on the controller's object either way.
                            Action<HashedString> callback = ReflectCache.fOnAnimComplete.GetValue(controller) as Action<HashedString>;
                            callback?.Invoke(anim);
                        }
                        controller.gameObject.Trigger(-1061186183);
                    }
                }

                if (ReflectCache.fTransitionDriver == null) return;
                object driver = ReflectCache.fTransitionDriver.GetValue(__instance);
                if (driver == null) return;

                if (ReflectCache.fTransition == null) return;
                object transition = ReflectCache.fTransition.GetValue(driver);
                if (transition == null) return;

                if (ReflectCache.fStart == null) return;
                NavType startType = (NavType)ReflectCache.fStart.GetValue(transition);
                NavType endType = (NavType)ReflectCache.fEnd.GetValue(transition);
                int targetX = (int)ReflectCache.fX.GetValue(transition);
                int targetY = (int)ReflectCache.fY.GetValue(transition);

                // Global Stall Threshold 30 Ticks ≈ 0.5s
                if (recovery.lastDestX != targetX || recovery.lastDestY != targetY)
                {
                    // A changed target cell restarts the stall count from 0; this batch then adds
                    // its 10 on top.
                    recovery.stallTicks = 0;
                    recovery.lastDestX = targetX;
                    recovery.lastDestY = targetY;
                }

                // NavType Teleport Stalled
                if (!skipTeleportStall)
                {
                    // Example: three batches with the same teleport target push stallTicks to 10,
                    // 20 and 30; at 30 the driver's completion flag is set, its animation-complete
                    // method is invoked with a null argument, and the count restarts. Teleport
                    // transitions return here, before the tube handling below.
                    if (endType == NavType.Teleport || startType == NavType.Teleport)
                    {
                        recovery.stallTicks += 10;
                        if (recovery.stallTicks >= 30)
                        {
                            if (ReflectCache.fIsComplete != null)
                            {
                                ReflectCache.fIsComplete.SetValue(driver, true);
                            }
                            if (ReflectCache.mOnAnimComplete != null)
                            {
                                ReflectCache.mOnAnimComplete?.Invoke(driver, new object[] { null });
                            }
                            recovery.stallTicks = 0;
                        }
                        return;
                    }
                }

                // Transition Layer Blockage (NavType.Tube)
                if (startType == NavType.Tube || endType == NavType.Tube)
                {
                    // Each non-tube override layer gets EndTransition called with the navigator
                    // and transition, then is removed. Walking from the end keeps RemoveAt from
                    // shifting entries not yet visited. If EndTransition throws, the removal in
                    // the same try is skipped and the layer stays.
                    if (ReflectCache.fOverrideLayers != null)
                    {
                        System.Collections.IList layers = ReflectCache.fOverrideLayers.GetValue(driver) as System.Collections.IList;
                        if (layers != null && layers.Count > 0)
                        {
                            // Only clear non-tube layers to preserve underground tube transit
                            for (int i = layers.Count - 1; i >= 0; i--)
                            {
                                object layer = layers[i];
                                if (layer != null)
                                {
                                    // Matching is by type name substring, so any layer whose class
                                    // name contains Tube is kept.
                                    string layerName = layer.GetType().Name;
                                    // Tube layers are preserved
                                    if (!layerName.Contains("Tube"))
                                    {
                                        try
                                        {
                                            MethodInfo endMethod = layer.GetType().GetMethod("EndTransition", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                            if (endMethod != null) endMethod.Invoke(layer, new object[] { __instance, transition });
                                            layers.RemoveAt(i);
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }

    // Proactive NavGridTransition Layer Injection (Teleport initialization)
    [HarmonyPatch(typeof(Navigator), "OnSpawn")]
    public class Navigator_OnSpawn_TeleportPatch
    {
        /// <summary>
        /// Adds a NavTeleportTransitionLayer to a rover's transition driver override list unless a
        /// layer whose type name contains NavTeleport is already there, so repeated spawns do not
        /// stack copies. The layer is created by type name with the navigator as its constructor
        /// argument; if the type does not resolve nothing is added.
        /// </summary>
        public static void Postfix(Navigator __instance)
        {
            try
            {
                KPrefabID kPrefabID = __instance.GetComponent<KPrefabID>();
                if (kPrefabID != null)
                {
                    if (kPrefabID.HasTag("ScoutRover") || kPrefabID.HasTag("ScoutBot"))
                    {
                        if (__instance.transitionDriver != null)
                        {
                            // Inject NavTeleportTransitionLayer
                            FieldInfo fiOverrideLayers = typeof(TransitionDriver).GetField("overrideLayers", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                            if (fiOverrideLayers != null)
                            {
                                System.Collections.IList layers = fiOverrideLayers.GetValue(__instance.transitionDriver) as System.Collections.IList;
                                if (layers != null)
                                {
                                    bool hasTeleportLayer = false;
                                    for (int i = 0; i < layers.Count; i++)
                                    {
                                        if (layers[i] != null && layers[i].GetType().Name.Contains("NavTeleport"))
                                        {
                                            hasTeleportLayer = true;
                                            break;
                                        }
                                    }
                                    if (!hasTeleportLayer)
                                    {
                                        Type teleportLayerType = Type.GetType("NavTeleportTransitionLayer, Assembly-CSharp");
                                        if (teleportLayerType != null)
                                        {
                                            object newLayer = Activator.CreateInstance(teleportLayerType, new object[] { __instance });
                                            layers.Add(newLayer);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(MinionPathFinderAbilities), "Refresh", new Type[] { typeof(Navigator) })]
    public class MinionPathFinderAbilities_Refresh_Patch
    {
        // Field handles are resolved once, when the class is first used; any that come back null
        // are skipped in Prefix.
        private static readonly FieldInfo fProxyID = typeof(MinionPathFinderAbilities).GetField("proxyID", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo fDefaultKey = typeof(MinionPathFinderAbilities).GetField("accessControlDefaultKey", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo fOutOfFuel = typeof(MinionPathFinderAbilities).GetField("out_of_fuel", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo fSwim = typeof(MinionPathFinderAbilities).GetField("hasSwimSkill", BindingFlags.Instance | BindingFlags.NonPublic);

        // For rovers this replaces Refresh entirely: returning false skips the original even if a
        // reflected write throws, since the return sits outside the try. The door-access proxy id
        // becomes the id of the rover's prefab tag and the default key the id of the Robot tag,
        // while the fuel and swim flags are forced false. Non-rovers and a null navigator run the
        // original.
        public static bool Prefix(MinionPathFinderAbilities __instance, Navigator navigator)
        {
            if (navigator == null) return true;
            KPrefabID kPrefabID = navigator.GetComponent<KPrefabID>();
            if (kPrefabID != null)
            {
                if (kPrefabID.HasTag("ScoutRover") || kPrefabID.HasTag("ScoutBot"))
                {
                    try
                    {
                        // Without a restriction serializer the access ids keep their previous
                        // values, but the flag writes below still happen.
                        if (GridRestrictionSerializer.Instance != null)
                        {
                            if (fProxyID != null) fProxyID.SetValue(__instance, GridRestrictionSerializer.Instance.GetTagId(kPrefabID.PrefabTag));
                            if (fDefaultKey != null) fDefaultKey.SetValue(__instance, GridRestrictionSerializer.Instance.GetTagId(GameTags.Robot));
                        }
                        if (fOutOfFuel != null) fOutOfFuel.SetValue(__instance, false);
                        if (fSwim != null) fSwim.SetValue(__instance, false);
                    }
                    catch (Exception ex) { Debug.LogWarning("[SuperRover] rover door keys: " + ex.Message); }
                    return false;
                }
            }
            return true;
        }
    }

    // Global TransitionLayer Crash Shield
    public static class TransitionLayer_CrashShield
    {
        /// <summary>
        /// As a Harmony finalizer, returning null swallows the exception and returning it rethrows.
        /// Only NullReferenceException is swallowed, and only when the patched method's navigator
        /// argument, bound by parameter name, is a rover; other exceptions and navigators pass
        /// through.
        /// </summary>
        public static Exception NavigatorFinalizer(Exception __exception, Navigator navigator)
        {
            if (__exception is NullReferenceException && navigator != null)
            {
                KPrefabID kPrefabID = navigator.GetComponent<KPrefabID>();
                if (kPrefabID != null)
                {
                    if (kPrefabID.HasTag("ScoutRover") || kPrefabID.HasTag("ScoutBot"))
                    {
                        return null;
                    }
                }
            }
            return __exception;
        }

        /// <summary>
        /// Swallows any NullReferenceException, whatever object was involved, and passes other
        /// exceptions through.
        /// </summary>
        public static Exception DriverFinalizer(Exception __exception)
        {
            if (__exception is NullReferenceException)
            {
                return null;
            }
            return __exception;
        }

        /// <summary>
        /// Patches BeginTransition and EndTransition on the tube, teleport and door layers, plus
        /// the airlock door layer when that type resolves by name, with NavigatorFinalizer. Each
        /// method is patched inside its own try, so a missing method or a failed patch skips only
        /// that one.
        /// </summary>
        public static void RegisterAll(Harmony harmony)
        {
            try
            {
                System.Collections.Generic.List<Type> types = new System.Collections.Generic.List<Type>
                {
                    typeof(TubeTransitionLayer),
                    typeof(NavTeleportTransitionLayer),
                    typeof(DoorTransitionLayer)
                };

                Type airlockLayerType = Type.GetType("AirlockDoorTransitionLayer, Assembly-CSharp");
                if (airlockLayerType != null)
                {
                    types.Add(airlockLayerType);
                }

                MethodInfo navFinalizer = typeof(TransitionLayer_CrashShield).GetMethod("NavigatorFinalizer");

                foreach (Type t in types)
                {
                    string[] methods = new string[] { "BeginTransition", "EndTransition" };
                    foreach (string m in methods)
                    {
                        try
                        {
                            MethodInfo target = t.GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            if (target != null)
                            {
                                harmony.Patch(target, finalizer: new HarmonyMethod(navFinalizer));
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }

    // Compatibility Patches
    [HarmonyPatch(typeof(Db), "Initialize")]
    public class Db_Initialize_Diagnostic_Patch
    {
        /// <summary>
        /// Registers display strings for the scout rover kit and the industrial products recipe
        /// category under their string keys; a failure is swallowed.
        /// </summary>
        public static void OnLoad()
        {
            try
            {
                Strings.Add("STRINGS.ITEMS.INDUSTRIAL_PRODUCTS.SCOUTROVERKIT.NAME", "Scout Rover Kit");
                Strings.Add("STRINGS.ITEMS.INDUSTRIAL_PRODUCTS.SCOUTROVERKIT.DESC", "A compact kit that deploys into a Scout Rover.");
                Strings.Add("STRINGS.UI.UISIDESCREENS.FABRICATORSIDESCREEN.RECIPE_CATEGORY_INDUSTRIALPRODUCTS", "Industrial Products");
            }
            catch { }
        }
    }

    [HarmonyPatch]
    public class CrittersShedFurOnBrush_Compat_Patch
    {
        /// <summary>
        /// Prepare returning false makes Harmony skip this patch class, so it applies only when the
        /// nested type named below resolves.
        /// </summary>
        public static bool Prepare()
        {
            return Type.GetType("CrittersShedFurOnBrush.Patches+AddSheddingToGroomStation+<>c, CrittersShedFurOnBrush") != null;
        }

        public static MethodBase TargetMethod()
        {
            Type targetType = Type.GetType("CrittersShedFurOnBrush.Patches+AddSheddingToGroomStation+<>c, CrittersShedFurOnBrush");
            if (targetType != null)
            {
                return targetType.GetMethod("<Postfix>b__0_0", BindingFlags.NonPublic | BindingFlags.Instance);
            }
            return null;
        }

        /// <summary>
        /// __1 binds to the target's second argument. When that worker carries RoverTraitsComponent
        /// it is swapped for the worker of the first live duplicant; with no live duplicant, or one
        /// without a WorkerBase, the rover stays as the argument.
        /// </summary>
        public static void Prefix(ref WorkerBase __1)
        {
            if (__1 != null && __1.GetComponent<RoverTraitsComponent>() != null)
            {
                MinionIdentity identity = Components.LiveMinionIdentities.Items.Count > 0 ? Components.LiveMinionIdentities.Items[0] : null;
                if (identity != null)
                {
                    WorkerBase dummy = identity.GetComponent<WorkerBase>();
                    if (dummy != null) __1 = dummy;
                }
            }
        }

        /// <summary>
        /// Swallows every NullReferenceException from the target, whoever the worker is; other
        /// exceptions pass through.
        /// </summary>
        public static Exception Finalizer(Exception __exception)
        {
            if (__exception is NullReferenceException)
            {
                return null;
            }
            return __exception;
        }
    }

    [HarmonyPatch]
    public class RanchStationConfig_Lambda_Patch
    {
        /// <summary>
        /// Searches RanchStationConfig's nested type named &lt;&gt;c for an instance method taking
        /// a GameObject then a WorkerBase, returning the first match in GetMethods order, or null
        /// when none matches.
        /// </summary>
        public static MethodBase TargetMethod()
        {
            Type nestedType = typeof(RanchStationConfig).GetNestedType("<>c", BindingFlags.NonPublic);
            if (nestedType != null)
            {
                System.Reflection.MethodInfo[] methods = nestedType.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                foreach (var m in methods)
                {
                    var parameters = m.GetParameters();
                    if (parameters.Length == 2 &&
                        parameters[0].ParameterType == typeof(GameObject) &&
                        parameters[1].ParameterType == typeof(WorkerBase))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// creature_go and rancher_wb bind to the target's parameters by name. When the target
        /// throws NullReferenceException with a rover as rancher, the ranching result is applied
        /// here: Ranched is added unless present, and Wildness drops by 25. The two steps sit in
        /// separate try blocks so one failing does not block the other, and the exception is
        /// swallowed even if the creature is null.
        /// </summary>
        public static Exception Finalizer(Exception __exception, GameObject creature_go, WorkerBase rancher_wb)
        {
            if (__exception is NullReferenceException)
            {
                if (rancher_wb != null && rancher_wb.GetComponent<RoverTraitsComponent>() != null)
                {
                    if (creature_go != null)
                    {
                        try
                        {
                            Klei.AI.Effects effects = creature_go.GetComponent<Klei.AI.Effects>();
                            if (effects != null && !effects.HasEffect("Ranched"))
                            {
                                effects.Add("Ranched", true);
                            }
                        }
                        catch (Exception) { }

                        try
                        {
                            Klei.AI.Amounts amounts = creature_go.GetAmounts();
                            if (amounts != null)
                            {
                                Klei.AI.AmountInstance wildness = amounts.Get("Wildness");
                                wildness?.ApplyDelta(-25f);
                            }
                        }
                        catch (Exception) { }
                    }
                    return null;
                }
            }
            return __exception;
        }
    }

    // Rovers completing artwork target the highest available stage
    [HarmonyPatch(typeof(Artable), "OnCompleteWork")]
    public static class Artable_OnCompleteWork_Patch
    {
        /// <summary>
        /// For rovers, sets the artable's userChosenTargetStage to the id of the last stage listed
        /// for its prefab, then always returns true so the original OnCompleteWork runs with that
        /// stage. Non-rover workers go straight to the original.
        /// </summary>
        public static bool Prefix(Artable __instance, WorkerBase worker)
        {
            if (worker == null || worker.GetComponent<RoverTraitsComponent>() == null)
                return true;

            try
            {
                Tag targetTag = __instance.GetComponent<KPrefabID>().PrefabID();
                System.Collections.IList stages = null;

                // Locate Db.ArtableStages
                object db = null;

                // The stage database is tried in order: a static GetArtableStages method, then an
                // ArtableStages property on the Db instance, then a field of that name; if none
                // yields an object the original runs unchanged.
                MethodInfo sMethod = typeof(Db).GetMethod("GetArtableStages", BindingFlags.Public | BindingFlags.Static);
                if (sMethod != null)
                {
                    db = sMethod.Invoke(null, null);
                }
                else
                {
                    Db instD = Db.Get();
                    if (instD != null)
                    {
                        PropertyInfo p = typeof(Db).GetProperty("ArtableStages", BindingFlags.Public | BindingFlags.Instance);
                        if (p != null)
                        {
                            db = p.GetValue(instD, null);
                        }
                        else
                        {
                            FieldInfo f = typeof(Db).GetField("ArtableStages", BindingFlags.Public | BindingFlags.Instance);
                            if (f != null)
                            {
                                db = f.GetValue(instD);
                            }
                        }
                    }
                }

                if (db == null)
                {
                    Debug.Log("[SuperRover] FAILED to locate ArtableStages database reference.");
                    return true;
                }

                MethodInfo getPrefabStages = db.GetType().GetMethod("GetPrefabStages", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (getPrefabStages != null)
                {
                    stages = getPrefabStages.Invoke(db, new object[] { targetTag }) as System.Collections.IList;
                }

                if (stages == null || stages.Count == 0)
                {
                    Debug.Log("[SuperRover] Native stage list for " + targetTag + " is null or empty.");
                    return true;
                }

                string maxStageId = null;
                // The last entry is taken as the target; with three stages that is stages[2]. Its
                // id comes from a field named id or, failing that, a property named Id, and a null
                // or empty id leaves the target stage as it was.
                object maxStageObj = stages[stages.Count - 1];
                if (maxStageObj != null)
                {
                    Type stageType = maxStageObj.GetType();
                    FieldInfo idField = stageType.GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (idField != null)
                    {
                        maxStageId = idField.GetValue(maxStageObj) as string;
                    }
                    else
                    {
                        PropertyInfo idProp = stageType.GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (idProp != null)
                        {
                            maxStageId = idProp.GetValue(maxStageObj, null) as string;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(maxStageId))
                {
                    FieldInfo userChosen = typeof(Artable).GetField("userChosenTargetStage", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (userChosen != null)
                    {
                        userChosen.SetValue(__instance, maxStageId);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log("[SuperRover] Exception in Prefix: " + ex.ToString());
            }

            return true;
        }

        /// <summary>
        /// Only ArgumentOutOfRangeException with a rover worker is swallowed; other exceptions and
        /// workers pass through.
        /// </summary>
        public static Exception Finalizer(Exception __exception, Artable __instance, WorkerBase worker)
        {
            if (worker != null && worker.GetComponent<RoverTraitsComponent>() != null && __exception is ArgumentOutOfRangeException)
            {
                return null;
            }
            return __exception;
        }
    }
}
