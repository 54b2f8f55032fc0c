/*
 * Adds Scout Rover kit recipes to the Crafting Table and makes rovers appear next to duplicants in
 * the errands side screens and the Jobs priority overview. Recipe registration runs once, after
 * the Crafting Table configures its recipes. Each spawned rover gets a RoverRowLink, which names
 * the rover and creates a RoverAssignablesProxy; that proxy is registered in a static list. The
 * Jobs table patches read the list to add rows. Sorting, tooltips, portraits and selection then
 * resolve each proxy row back to the rover, whose ChoreConsumer holds the priorities that are
 * shown and edited.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace SuperRover
{
    /// <summary>
    /// Registers Crafting Table recipes that assemble a Scout Rover kit out of
    /// refined metal. Only active when the recipe option is enabled and
    /// Spaced Out is running; registration happens once per session.
    /// </summary>
    public static class ModUtil_Registration
    {
        /// <summary>
        /// Static, so it stays set for the life of the process and makes every later call return at
        /// once.
        /// </summary>
        static bool sessionRegistered = false;

        public static void RegisterRoverRecipe()
        {
            try
            {
                // The flag is set only after the option and expansion checks pass, so a call that
                // returns early at one of those checks does not block a later registration.
                if (sessionRegistered) return;
                Config cfg = Config.Cached;
                if (!cfg.EnableRoverRecipe) return;
                if (!DlcManager.IsExpansion1Active()) return;
                sessionRegistered = true;

                // A Rover Kit can be built out of ANY refined metal: one recipe
                // per resource (name display Result). Derived from the element
                // catalog -- every solid that stays solid up to 100 C and wears
                // the RefinedMetal category or tag; depleted uranium excluded.
                List<Tag> variants = new List<Tag>
                {
                    GameTagExtensions.CreateTag(SimHashes.Iron),
                    GameTagExtensions.CreateTag(SimHashes.Copper),
                    GameTagExtensions.CreateTag(SimHashes.Gold),
                    GameTagExtensions.CreateTag(SimHashes.Lead),
                    GameTagExtensions.CreateTag(SimHashes.Aluminum),
                    GameTagExtensions.CreateTag(SimHashes.Cobalt),
                    GameTagExtensions.CreateTag(SimHashes.Steel),
                    GameTagExtensions.CreateTag(SimHashes.Tungsten),
                };
                // The element scan has its own guard, so if it throws, the eight fixed metals
                // above are still registered.
                try
                {
                    // 100f + 273.15f is 373.15 K, which is 100 °C; an element whose highTemp is
                    // 350 K melts below that and is skipped. Contains keeps the fixed entries from
                    // being added twice.
                    if (ElementLoader.elements != null)
                        foreach (Element elem in ElementLoader.elements)
                            if (elem != null && !elem.disabled && elem.IsSolid &&
                                (elem.materialCategory == GameTags.RefinedMetal ||
                                    elem.HasTag(GameTags.RefinedMetal)) &&
                                elem.highTemp >= 100f + 273.15f &&
                                elem.id != SimHashes.DepletedUranium &&
                                !variants.Contains(elem.tag))
                                variants.Add(elem.tag);
                }
                catch (Exception) { }

                // Each variant is built inside its own try, so one failed metal does not stop the
                // recipes for the rest.
                ComplexRecipeManager recipeManager = ComplexRecipeManager.Get();
                foreach (Tag variant in variants)
                {
                    try
                    {
                        // The ID is built from the variant's tag name, so a tag named Copper gives
                        // "CraftingTable_ScoutRoverKit_Copper", one distinct ID per metal.
                        string recipeID = "CraftingTable_ScoutRoverKit_" + variant.Name;
                        SuperRoverMod.CustomRecipeIDs.Add(recipeID);
                        // Drops any recipe the manager already holds under this ID, so a repeated
                        // registration leaves no older copy with the same ID.
                        recipeManager.recipes.RemoveAll(r => r.id == recipeID);
                        // 100 units of the chosen metal make one ScoutRoverKit in 45 seconds.
                        ComplexRecipe.RecipeElement[] ingredientElements =
                        {
                            new ComplexRecipe.RecipeElement(variant, 100f),
                        };
                        ComplexRecipe.RecipeElement[] outputElements =
                        {
                            new ComplexRecipe.RecipeElement((Tag)"ScoutRoverKit", 1f),
                        };
                        ComplexRecipe ccRecipe =
                            new ComplexRecipe(recipeID, ingredientElements, outputElements)
                            {
                                time = 45f,
                                description = "Assemble a Scout Rover deployment kit.",
                                nameDisplay = ComplexRecipe.RecipeNameDisplay.Result,
                                fabricators = new List<Tag> { "CraftingTable" },
                                sortOrder = 1
                            };
                        // recipeGroup and recipeCategoryID are looked up by reflection and set
                        // only when present; when a field is missing, the recipe keeps its default
                        // for it.
                        FieldInfo recipeGroupField =
                            typeof(ComplexRecipe).GetField("recipeGroup",
                                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (recipeGroupField != null)
                            recipeGroupField.SetValue(ccRecipe, (HashedString)"ScoutRoverKitGroup");
                        FieldInfo recipeCategoryIDField =
                            typeof(ComplexRecipe).GetField("recipeCategoryID",
                                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (recipeCategoryIDField != null)
                            recipeCategoryIDField.SetValue(ccRecipe,
                                "CraftingTable_I_0_O_ScoutRoverKit_Default_ScoutRoverKit");
                        // The sprite is loaded once per variant. It is written into every
                        // Sprite-typed instance field of ComplexRecipe, public or not, so
                        // whichever of those fields the UI reads shows the custom icon.
                        Sprite customSprite = AssetLoader.LoadCustomSprite();
                        if (customSprite != null)
                        {
                            foreach (FieldInfo field in typeof(ComplexRecipe)
                                .GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                            {
                                if (field.FieldType == typeof(Sprite))
                                    field.SetValue(ccRecipe, customSprite);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning($"[SuperRover] Kit recipe for {variant.Name} failed: {e.Message}");
                    }
                }

                // The logged count covers all candidate metals, including any whose recipe failed
                // and was logged above.
                List<string> names = new List<string>();
                foreach (Tag variant in variants) names.Add(variant.Name);
                Debug.Log($"[SuperRover] Kit recipe: {variants.Count} refined metals " +
                    $"({string.Join(", ", names.ToArray())})");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[SuperRover] Kit recipe registration failed: {e.Message}");
            }
        }
    }

    /// <summary>
    /// As a postfix, registration runs right after the Crafting Table's own recipes are configured.
    /// </summary>
    [HarmonyPatch(typeof(CraftingTableConfig), "ConfigureRecipes")]
    public class CraftingTableConfig_ConfigureRecipes_Patch
    {
        public static void Postfix()
        {
            ModUtil_Registration.RegisterRoverRecipe();
        }
    }

    /// <summary>
    /// The Errands side screen tab: living rovers are accepted as targets;
    /// everything else goes through the original validation.
    /// </summary>
    [HarmonyPatch(typeof(DetailsScreen), "InitiateSidescreenTabs")]
    public static class DetailsScreen_InitiateSidescreenTabs_Patch
    {
        /// <summary>
        /// Wraps the tab's existing validator instead of replacing it: living rovers pass, and
        /// every other target, including dead rovers, gets the original answer.
        /// </summary>
        public static void Postfix(DetailsScreen __instance)
        {
            try
            {
                var errandsTab = __instance.GetTabOfType(DetailsScreen.SidescreenTabTypes.Errands);
                if (errandsTab == null) return;
                // The original callback is captured before the assignment, so the new lambda calls
                // the old check and not itself.
                Func<GameObject, DetailsScreen.SidescreenTab, bool> orig = errandsTab.ValidateTargetCallback;
                errandsTab.ValidateTargetCallback = (target, t) =>
                {
                    if (target != null && ModUtil.IsRover(target) && !target.HasTag(GameTags.Dead))
                        return true;   // living rovers: errands tab
                    // With no original callback, any non-rover target is rejected.
                    return orig != null && orig(target, t);
                };
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[SuperRover] Errands tab hook failed: {e.Message}");
            }
        }
    }

    /// <summary>
    /// The duplicant errands side screen also accepts living rovers.
    /// </summary>
    [HarmonyPatch(typeof(MinionTodoSideScreen), "IsValidForTarget")]
    public static class MinionTodoSideScreen_IsValidForTarget_Patch
    {
        /// <summary>
        /// Only turns a rejection into acceptance, and only for living rovers; a target the
        /// original already accepted is left as it is.
        /// </summary>
        public static void Postfix(GameObject target, ref bool __result)
        {
            if (!__result && target != null && ModUtil.IsRover(target)
                && !target.HasTag(GameTags.Dead))
                __result = true;
        }
    }

    /// <summary>
    /// PopulateElements calls Schedulable.GetSchedule() on the target's
    /// Schedulable without a null check; a rover may have none, so the call
    /// is replaced with a null-safe wrapper.
    /// </summary>
    [HarmonyPatch(typeof(MinionTodoSideScreen), "PopulateElements")]
    public static class MinionTodoSideScreen_PopulateElements_Patch
    {
        /// <summary>
        /// Stands in for the instance call. The receiver that was on the stack becomes the
        /// argument, so the IL stack shape is unchanged, and a null Schedulable yields a null
        /// schedule.
        /// </summary>
        public static Schedule SafeGetSchedule(Schedulable schedulable)
        {
            return schedulable == null ? null : schedulable.GetSchedule();
        }
        /// <summary>
        /// MethodReplacer swaps every call to the parameterless public GetSchedule in
        /// PopulateElements. If either method cannot be found, the IL is returned unchanged.
        /// </summary>
        public static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo bare = typeof(Schedulable).GetMethod("GetSchedule",
                BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            MethodInfo safe = typeof(MinionTodoSideScreen_PopulateElements_Patch)
                .GetMethod("SafeGetSchedule", BindingFlags.Static | BindingFlags.Public);
            if (bare == null || safe == null) return instructions;
            return Transpilers.MethodReplacer(instructions, bare, safe);
        }
    }

    /// <summary>
    /// Attached to a rover: gives it a name from NAMES when it still wears the
    /// model name (or an auto-numbered one), and owns the proxy that puts the
    /// rover into the Jobs overview.
    /// </summary>
    public class RoverRowLink : KMonoBehaviour
    {
        // Names handed out to unnamed rovers.
        public static readonly string[] NAMES =
        {
            "Steve", "Doris", "Kevin", "Gary", "Brenda", "Norbert", "Gus", "Mabel",
            "Rusty", "Sprocket", "Clank", "Pebble", "Widget", "Nugget", "Biscuit",
            "Toaster", "Dusty", "Rivet", "Cogsworth", "Bolt", "Gizmo", "Shovelbert",
            "R0ck5", "D1gg3r", "Gr1t", "B0LT", "M0ss", "5teve", "Dr1ll",
            "L00p", "Sp4rk", "W1dg3t", "R3x", "K1lo",
            // Satirical: famous robots, desk ornaments, and a tribute to the ghouls.
            "R3-D2", "C-4PO", "WALL-Y", "EVE-2", "HAL 9001", "T-801", "Robby Jr.",
            "Johnny 6", "K-3SO", "BB-9", "Marvin II", "Bender's Cousin", "Data's Nephew",
            "Baymin", "Robo-Bob", "Optimus Slime", "Dalek Dave", "Mecha Gerald",
            "Rosie's Aunt", "Twiki Two", "Huey's Brother", "Dewey 2", "Ultron Lite",
            "ED-208", "Vicki Jr.", "Gort Minor", "Tin Tim", "Sir Digsalot", "Lady Lugnut",
            "Captain Crumb", "Mr. Muddy", "Professor Pebble", "Count Cobalt",
        };

        /// <summary>
        /// Can be null when proxy creation threw or when Create found no prefab; OnCleanUp checks
        /// for that.
        /// </summary>
        public RoverAssignablesProxy proxy;
        /// <summary>
        /// The name is settled before the proxy is created, and a proxy failure is only logged, so
        /// the rover still spawns.
        /// </summary>
        protected override void OnSpawn()
        {
            base.OnSpawn();
            EnsureName();
            try { proxy = RoverAssignablesProxy.Create(this); }
            catch (Exception e) { Debug.LogWarning($"[SuperRover] rover row failed: {e.Message}"); }
        }

        /// <summary>
        /// Destroying the proxy's GameObject leads to its OnCleanUp, which takes it out of
        /// RoverAssignablesProxy.All, so no Jobs row is left pointing at a removed rover.
        /// </summary>
        protected override void OnCleanUp()
        {
            if (proxy != null)
            {
                Util.KDestroyGameObject(proxy.gameObject);
                proxy = null;
            }
            base.OnCleanUp();
        }

        /// <summary>
        /// A fresh rover is named after its model, so every rover would read
        /// the same on the overview table. Give unnamed rovers a name drawn
        /// from NAMES instead, preferring ones no other rover already wears;
        /// when all are taken, fall back to " II" variants, then to numbering.
        /// </summary>
        void EnsureName()
        {
            UserNameable un = GetComponent<UserNameable>();
            if (un == null) return;
            // A saved name set by the player takes precedence. Without one, the displayed proper
            // name is checked. Only a model name or an auto-numbered name is replaced, so a chosen
            // name survives respawn.
            string current = string.IsNullOrEmpty(un.savedName)
                ? GetProperName() : un.savedName;
            if (!(IsModelName(current) || IsAutoNumbered(current))) return;

            // Collects the saved names of all other rovers among the live brains; duplicants and
            // this rover are skipped.
            HashSet<string> taken = new HashSet<string>();
            foreach (Brain b in Components.Brains.Items)
            {
                if (b == null || b.gameObject == gameObject) continue;
                if (!ModUtil.IsRover(b.gameObject)) continue;
                UserNameable other = b.GetComponent<UserNameable>();
                if (other != null && !string.IsNullOrEmpty(other.savedName))
                    taken.Add(other.savedName);
            }

            // First choice is any NAMES entry not in use. When every one is taken, the pool
            // becomes the " II" forms that are not in use, so "Steve" taken leads to "Steve II".
            List<string> pool = new List<string>();
            foreach (string n in NAMES) if (!taken.Contains(n)) pool.Add(n);
            if (pool.Count == 0)
                foreach (string n in NAMES)
                    if (!taken.Contains(n + " II")) pool.Add(n + " II");

            if (pool.Count > 0)
                un.SetName(pool[UnityEngine.Random.Range(0, pool.Count)]);
            else
            {
                // Used only when both pools are empty. With base name "Rover" and "Rover 1" and
                // "Rover 2" taken, i climbs to 3 and the name is "Rover 3".
                int i = 1;
                while (taken.Contains(BaseName() + " " + i)) i++;
                un.SetName(BaseName() + " " + i);
            }
        }

        /// <summary>True for "model name N" names -- auto-generated, never
        /// explicitly chosen.</summary>
        static bool IsAutoNumbered(string name)
        {
            // Link formatting is stripped and the name trimmed first. "Rover 12" passes, while
            // "Rover", "Rover " and "Rover 1a" fail, because after the base name and space there
            // must be at least one character and all must be digits.
            if (string.IsNullOrEmpty(name)) return false;
            string s = STRINGS.UI.StripLinkFormatting(name).Trim();
            string bName = BaseName() + " ";
            if (!s.StartsWith(bName) || s.Length == bName.Length) return false;
            for (int i = bName.Length; i < s.Length; i++)
                if (!char.IsDigit(s[i])) return false;
            return true;
        }

        /// <summary>
        /// Falls back to "Rover" when the localized model name is null or empty, so the naming
        /// checks always have a base to compare against.
        /// </summary>
        static string BaseName()
        {
            string full = (string)STRINGS.ROBOTS.MODELS.SCOUT.NAME;
            if (!string.IsNullOrEmpty(full)) return STRINGS.UI.StripLinkFormatting(full);
            return "Rover";
        }

        /// <summary>True for an empty name or the localized model name.</summary>
        static bool IsModelName(string name)
        {
            // A null or empty name counts as a model name, so an unnamed rover is always given a
            // name.
            if (string.IsNullOrEmpty(name)) return true;
            string s = STRINGS.UI.StripLinkFormatting(name).Trim();
            return s == BaseName();
        }

        public string GetProperName() => gameObject.GetProperName();
    }

    /// <summary>
    /// The identity a rover's overview row is bound to. It owns nothing;
    /// its name reads through the rover.
    /// </summary>
    public class RoverRowIdentity : KMonoBehaviour, IAssignableIdentity
    {
        /// <summary>
        /// Set by RoverAssignablesProxy.Create; until then, or after the rover is gone, the name
        /// reads as empty.
        /// </summary>
        public RoverRowLink rover;

        public string GetProperName() => rover != null ? rover.GetProperName() : "";
        public List<Ownables> GetOwners() => null;
        public Ownables GetSoleOwner() => null;
        /// <summary>
        /// this == null uses Unity's overloaded equality, so a destroyed component also reports
        /// null, as does one with no rover.
        /// </summary>
        public bool IsNull() => this == null || rover == null;
        public bool HasOwner(Assignables owner) => false;
        public int NumOwners() => 0;
    }

    /// <summary>
    /// Prefab for the proxy object that stands for a rover in the Jobs overview.
    /// </summary>
    public class RoverAssignablesProxyConfig : IEntityConfig
    {
        public const string ID = "SuperRoverAssignablesProxy";
        /// <summary>
        /// Returning null applies no DLC restriction to the prefab.
        /// </summary>
        public string[] GetDlcIds() { return null; }
        /// <summary>
        /// Adds the two components that RoverAssignablesProxy.Create fetches from each new
        /// instance.
        /// </summary>
        public GameObject CreatePrefab()
        {
            GameObject inst = EntityTemplates.CreateEntity(ID, ID, false);
            inst.AddOrGet<RoverRowIdentity>();
            inst.AddOrGet<RoverAssignablesProxy>();
            return inst;
        }
        public void OnPrefabInit(GameObject inst) { }
        public void OnSpawn(GameObject inst) { }
    }

    /// <summary>
    /// Stands in for a duplicant in the Jobs table and forwards the IPersonalPriorityManager calls
    /// to the rover's ChoreConsumer. Members of All are added by Create and removed in OnCleanUp.
    /// </summary>
    public class RoverAssignablesProxy : MinionAssignablesProxy, IPersonalPriorityManager
    {
        public RoverRowLink rover;
        // The base class's setup and spawn logic is skipped on purpose.
        protected override void OnPrefabInit() { }
        protected override void OnSpawn() { }
        /// <summary>
        /// Removal from All is the only cleanup done here; the base cleanup is not called.
        /// </summary>
        protected override void OnCleanUp() { All.Remove(this); }

        /// <summary>All live proxies; the overview adds one row for each.</summary>
        public static readonly List<RoverAssignablesProxy> All = new List<RoverAssignablesProxy>();

        /// <summary>
        /// Returns null when the prefab is not registered. Otherwise the identity and the proxy are
        /// pointed at the same rover before SetTarget, so the row's identity resolves its name
        /// through the rover. The proxy is added to All only after activation, and the Jobs table
        /// builds its rows from All.
        /// </summary>
        public static RoverAssignablesProxy Create(RoverRowLink link)
        {
            var prefab = Assets.GetPrefab(RoverAssignablesProxyConfig.ID);
            if (prefab == null) return null;
            var go = GameUtil.KInstantiate(prefab,
                Grid.SceneLayer.NoLayer, null, 0);
            RoverRowIdentity identity = go.GetComponent<RoverRowIdentity>();
            identity.rover = link;
            RoverAssignablesProxy proxy = go.GetComponent<RoverAssignablesProxy>();
            proxy.rover = link;
            proxy.SetTarget(identity, go);
            go.SetActive(true);
            All.Add(proxy);
            return proxy;
        }

        /// <summary>The rover's ChoreConsumer holds its personal priorities.</summary>
        public ChoreConsumer Consumer => rover != null ? rover.GetComponent<ChoreConsumer>() : null;

        /// <summary>
        /// Level 0 is returned without asking the consumer when there is no consumer or group
        /// attribute, or when the rover lacks that attribute, so rovers without the attribute show
        /// 0.
        /// </summary>
        public int GetAssociatedSkillLevel(ChoreGroup group)
        {
            ChoreConsumer c = Consumer;
            if (c == null || group == null || group.attribute == null) return 0;
            Klei.AI.Attributes attributes = c.gameObject.GetAttributes();
            if (attributes == null || attributes.Get(group.attribute.Id) == null)
                return 0;
            return c.GetAssociatedSkillLevel(group);
        }
        /// <summary>
        /// With no consumer, 3 is reported, and the tooltip then shows a value of 30.
        /// </summary>
        public int GetPersonalPriority(ChoreGroup group)
            => Consumer != null ? Consumer.GetPersonalPriority(group) : 3;
        /// <summary>
        /// Writes go straight to the rover's consumer; when the rover or its consumer is gone, the
        /// call does nothing.
        /// </summary>
        public void SetPersonalPriority(ChoreGroup group, int value)
        {
            ChoreConsumer c = Consumer;
            if (c != null) c.SetPersonalPriority(group, value);
        }
        public bool IsChoreGroupDisabled(ChoreGroup group)
            => Consumer != null && Consumer.IsChoreGroupDisabled(group);
        public void ResetPersonalPriorities()
        {
            ChoreConsumer c = Consumer;
            if (c != null) c.ResetPersonalPriorities();
        }
    }

    /// <summary>
    /// The Jobs overview gets one extra row per live rover proxy, injected
    /// into RefreshRows.
    /// </summary>
    [HarmonyPatch(typeof(TableScreen), "RefreshRows")]
    public static class TableScreen_RefreshRows_Rovers_Patch
    {
        /// <summary>
        /// Looked up once by reflection; if it is missing, Inject adds no rows.
        /// </summary>
        static MethodInfo addRow = typeof(TableScreen)
            .GetMethod("AddRow", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Adds a row for every live rover proxy, Jobs screen only.</summary>
        public static void Inject(TableScreen screen)
        {
            if (!(screen is JobsTableScreen) || addRow == null) return;
            // Iterates over a copy of All, so proxies added or removed while rows are built do not
            // disturb the loop.
            foreach (RoverAssignablesProxy proxy in RoverAssignablesProxy.All.ToArray())
                if (proxy != null && proxy.rover != null)
                    addRow.Invoke(screen,
                        new object[] { proxy } );
        }

        static MethodInfo injectRoverRows = typeof(TableScreen_RefreshRows_Rovers_Patch)
            .GetMethod("Inject", BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// Inserts "ldarg.0; call Inject" just before the first load of ClusterManager.Instance in
        /// RefreshRows. The pair consumes the screen and pushes nothing, so the stack is unchanged.
        /// If the anchor is not found, the IL is left as is and a warning is logged.
        /// </summary>
        public static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            // Hook before the first read of ClusterManager.Instance.
            FieldInfo clusterManagerInstance = typeof(ClusterManager)
                .GetField("Instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            int anchor = -1;
            for (int i = 0; i < code.Count; i++)
                if (code[i].opcode == OpCodes.Ldsfld && clusterManagerInstance != null
                    && Equals(code[i].operand, clusterManagerInstance)) { anchor = i; break; }
            if (anchor < 0 || injectRoverRows == null)
            {
                Debug.LogWarning("[SuperRover] Priorities: rover rows not hooked (RefreshRows changed)");
                return code;
            }
            // The anchor's labels move to the inserted load so jumps still land first.
            CodeInstruction loadScreen = new CodeInstruction(OpCodes.Ldarg_0);
            // Moving the anchor's labels onto the inserted load means any branch that targeted the
            // anchor also runs the injection first.
            loadScreen.labels.AddRange(code[anchor].labels);
            code[anchor].labels.Clear();
            code.Insert(anchor, loadScreen);
            code.Insert(anchor + 1, new CodeInstruction(OpCodes.Call, injectRoverRows));
            return code;
        }
    }

    /// <summary>
    /// Row sorting: a rover row has no MinionIdentity, so its identity is
    /// resolved to the rover's own GameObject.
    /// </summary>
    [HarmonyPatch(typeof(TableScreen), "SortRows")]
    public static class TableScreen_SortRows_Rovers_Patch
    {
        static MethodInfo rowObject = typeof(TableScreen_SortRows_Rovers_Patch)
            .GetMethod("RowObject", BindingFlags.Static | BindingFlags.Public);

        /// <summary>IAssignableIdentity → the rover's GameObject, the proxy's
        /// own GameObject when the rover is gone, null otherwise.</summary>
        public static UnityEngine.GameObject RowObject(IAssignableIdentity identity)
        {
            RoverAssignablesProxy proxy = identity as RoverAssignablesProxy;
            if (proxy != null && proxy.rover != null)
                return proxy.rover.gameObject;
            return proxy != null ? proxy.gameObject : null;
        }

        /// <summary>
        /// Before the first GetSoleOwner call, a type test is inserted on the identity already on
        /// the stack. A rover proxy is handed to RowObject, and control then jumps to just after
        /// the first GetTargetGameObject call, so the following code uses the GameObject RowObject
        /// returned. Any other identity falls through a nop into the original code.
        /// </summary>
        public static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions, ILGenerator il)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            // Anchors: the first IAssignableIdentity.GetSoleOwner call and the
            // first MinionAssignablesProxy.GetTargetGameObject call after it.
            MethodInfo getSoleOwner = typeof(IAssignableIdentity).GetMethod("GetSoleOwner");
            MethodInfo getTargetGameObject = typeof(MinionAssignablesProxy)
                .GetMethod("GetTargetGameObject");
            int sortPos = -1, worldPos = -1;
            for (int i = 0; i < code.Count; i++)
            {
                MethodInfo callee = code[i].operand as MethodInfo;
                if (callee == null) continue;
                if (sortPos < 0 && callee == getSoleOwner) sortPos = i;
                if (worldPos < 0 && callee == getTargetGameObject) worldPos = i;
            }
            // The jump must go forward past the GetSoleOwner call, so both calls are required, in
            // that order; otherwise the IL is returned unchanged.
            if (sortPos < 0 || worldPos < 0 || worldPos < sortPos)
            {
                Debug.LogWarning("[SuperRover] Priorities: world sorting not hooked (SortRows changed)");
                return code;
            }
            Label isProxy = il.DefineLabel(), joined = il.DefineLabel();
            // The label is placed on the instruction object itself, so it stays correct after the
            // insert below shifts indexes.
            code[worldPos + 1].labels.Add(joined);
            CodeInstruction frameLabel = new CodeInstruction(OpCodes.Nop);
            frameLabel.labels.Add(isProxy);
            // Dup keeps the original identity on the stack while its copy is consumed by the type
            // test. On the rover path, RowObject consumes that original and leaves a GameObject on
            // the stack, which is what the original code has at the jump target.
            code.InsertRange(sortPos, new[] {
                new CodeInstruction(OpCodes.Dup),
                new CodeInstruction(OpCodes.Isinst, typeof(RoverAssignablesProxy)),
                new CodeInstruction(OpCodes.Brfalse, isProxy),
                new CodeInstruction(OpCodes.Call, rowObject),
                new CodeInstruction(OpCodes.Br, joined),
                frameLabel,   // not a rover proxy: continue with the original code
            });
            return code;
        }
    }

    /// <summary>
    /// Hides rows of other robot proxies that stand for a Scout Rover, so a
    /// rover is never listed twice.
    /// </summary>
    [HarmonyPatch(typeof(TableScreen), "AddRow")]
    public static class TableScreen_AddRow_Rovers_Patch
    {
        /// <summary>
        /// Returning false skips the original AddRow. That happens only for an identity whose type
        /// is named RobotAssignablesProxy and whose PrefabID property holds a Tag named
        /// "ScoutRover". Rover proxies, other identities and any reflection failure all keep their
        /// row.
        /// </summary>
        public static bool Prefix(IAssignableIdentity minion)
        {
            if (minion == null || minion is RoverAssignablesProxy)
                return true;
            Type t = minion.GetType();
            // matched by type name, no foreign type to reference
            if (t.Name != "RobotAssignablesProxy") return true;
            try
            {
                PropertyInfo prop = t.GetProperty("PrefabID");
                object id = prop != null ? prop.GetValue(minion, null) : null;
                if (id is Tag && ((Tag)id).Name == "ScoutRover") return false;
            }
            catch (Exception) { }
            return true;
        }
    }

    /// <summary>
    /// Runs before the original, so a rover proxy row is laid out as a duplicant row and gets the
    /// priority cells.
    /// </summary>
    [HarmonyPatch(typeof(TableRow), "ConfigureContent")]
    public static class TableRow_ConfigureContent_Rovers_Patch
    {
        public static void Prefix(TableRow __instance, IAssignableIdentity minion)
        {
            if (minion is RoverAssignablesProxy)
                __instance.rowType = TableRow.RowType.Minion;
        }
    }

    /// <summary>
    /// A rover row's priority manager is its proxy.
    /// </summary>
    [HarmonyPatch(typeof(JobsTableScreen), "GetPriorityManager")]
    public static class JobsTableScreen_GetPriorityManager_Rovers_Patch
    {
        /// <summary>
        /// Fills in the manager only when the original found none, so duplicant rows are
        /// unaffected.
        /// </summary>
        public static void Postfix(TableRow row, ref IPersonalPriorityManager __result)
        {
            if (__result == null && row != null && row.GetIdentity() is RoverAssignablesProxy)
                __result = (RoverAssignablesProxy)row.GetIdentity();
        }
    }

    /// <summary>
    /// The per-chore-group hover tooltip for a rover row, built from the
    /// rover's own name, priorities, traits and skill level.
    /// </summary>
    [HarmonyPatch(typeof(JobsTableScreen), "HoverPersonalPriority")]
    public static class JobsTableScreen_HoverPersonalPriority_Rovers_Patch
    {
        static MethodInfo priorityStr = typeof(JobsTableScreen)
            .GetMethod("GetPriorityStr", BindingFlags.NonPublic | BindingFlags.Instance);
        static MethodInfo usage = typeof(JobsTableScreen)
            .GetMethod("GetUsageString", BindingFlags.NonPublic | BindingFlags.Instance);
        static MethodInfo widgetRow = typeof(TableScreen)
            .GetMethod("GetWidgetRow", BindingFlags.NonPublic | BindingFlags.Instance);
        static MethodInfo widgetColumn = typeof(TableScreen)
            .GetMethod("GetWidgetColumn", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Runs after the original tooltip is built and, for rover rows only, replaces its
        /// contents. Header cells, non-rover rows and missing reflection targets return early. Any
        /// exception is logged and ends the rebuild at that point.
        /// </summary>
        public static void Postfix(JobsTableScreen __instance, object widget_go_obj)
        {
            try
            {
                GameObject go = widget_go_obj as GameObject;
                if (go == null) return;   // empty header cell
                if (widgetRow == null || widgetColumn == null) return;
                TableRow tableRow = widgetRow.Invoke(__instance, new object[] { go }) as TableRow;
                RoverAssignablesProxy proxy = tableRow != null
                    ? tableRow.GetIdentity() as RoverAssignablesProxy : null;
                if (proxy == null || proxy.rover == null) return;
                PrioritizationGroupTableColumn column =
                    widgetColumn.Invoke(__instance, new object[] { go }) as PrioritizationGroupTableColumn;
                ChoreGroup group = column != null ? column.userData as ChoreGroup : null;
                ToolTip tt = go.GetComponentInChildren<ToolTip>();
                if (group == null || tt == null) return;
                string nm = proxy.rover.GetProperName();
                tt.ClearMultiStringTooltip();
                if (proxy.IsChoreGroupDisabled(group))
                {
                    Klei.AI.Trait trait = null;
                    Klei.AI.Traits traits = proxy.rover.GetComponent<Klei.AI.Traits>();
                    // If the rover's traits do not name a disabling trait, the tooltip shows
                    // "Super Rover options" as the reason.
                    if (traits != null) traits.IsChoreGroupDisabled(group, out trait);
                    string line = STRINGS.UI.JOBSSCREEN.TRAIT_DISABLED.ToString()
                        .Replace("{Name}", nm).Replace("{Job}", group.Name)
                        .Replace("{Trait}", trait != null ? trait.Name : "Super Rover options");
                    tt.AddMultiStringTooltip(line, null);
                }
                else
                {
                    // The priority value shown is the priority times ten, so priority 4 reads as
                    // 40. When GetPriorityStr is unavailable, the bare number is used as the
                    // priority text.
                    int priority = proxy.GetPersonalPriority(group);
                    object pStr = priorityStr != null
                        ? priorityStr.Invoke(__instance, new object[] { priority }) : null;
                    string line = STRINGS.UI.JOBSSCREEN.ITEM_TOOLTIP.ToString()
                        .Replace("{Name}", nm).Replace("{Job}", group.Name)
                        .Replace("{Priority}", pStr != null ? pStr.ToString() : priority.ToString())
                        .Replace("{PriorityValue}", (priority * 10).ToString());
                    tt.AddMultiStringTooltip(line, null);
                    if (group.attribute != null)
                    {
                        // skill line with the level colourized in the ability style
                        string skill = "\n" + STRINGS.UI.JOBSSCREEN.MINION_SKILL_TOOLTIP
                            .ToString().Replace("{Name}", nm)
                            .Replace("{Attribute}", group.attribute.Name)
                            + GameUtil.ColourizeString(
                                __instance.TooltipTextStyle_Ability.textColor,
                                proxy.GetAssociatedSkillLevel(group).ToString());
                        tt.AddMultiStringTooltip(skill, null);
                    }
                }
                // The usage hint is added after a horizontal rule, on both the disabled and the
                // enabled paths.
                if (usage != null)
                    tt.AddMultiStringTooltip(
                        STRINGS.UI.HORIZONTAL_RULE + "\n" + usage.Invoke(__instance, null), null);
            }
            catch (Exception e) { Debug.LogWarning($"[SuperRover] rover tooltip failed: {e.Message}"); }
        }
    }

    /// <summary>
    /// The portrait of a rover row: the controller gets the ScoutRover
    /// prefab's own anims at a quarter scale, playing "ui". Only rover
    /// identities take this path; duplicant portraits are untouched.
    /// </summary>
    [HarmonyPatch(typeof(CrewPortrait), "SetPortraitData")]
    public static class CrewPortrait_SetPortraitData_Rovers_Patch
    {
        /// <summary>
        /// Returning false skips the original portrait setup, which happens only after the rover
        /// anims are in place. Any missing prefab, anim or exception returns true, so the default
        /// portrait is drawn instead.
        /// </summary>
        public static bool Prefix(IAssignableIdentity identityObject,
            KBatchedAnimController controller)
        {
            if (!(identityObject is RoverAssignablesProxy) || controller == null)
                return true;
            try
            {
                GameObject prefab = Assets.GetPrefab(Tag.Get("ScoutRover"));
                KBatchedAnimController source = prefab != null
                    ? prefab.GetComponent<KBatchedAnimController>() : null;
                if (source == null || source.AnimFiles == null) return true;
                // The controller is deactivated while its anims are swapped and any symbol
                // overrides cleared, then reactivated at a quarter of its scale before the looping
                // "ui" anim starts.
                controller.gameObject.SetActive(false);
                controller.SwapAnims(source.AnimFiles);
                SymbolOverrideController soc =
                    controller.GetComponent<SymbolOverrideController>();
                if (soc != null) soc.RemoveAllSymbolOverrides();
                controller.animScale = 0.25f;
                controller.gameObject.SetActive(true);
                controller.Play("ui", KAnim.PlayMode.Loop);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[SuperRover] rover portrait: {e.Message}");
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Selecting a rover row selects the rover itself, never the proxy.
    /// Duplicant rows keep their own path.
    /// </summary>
    [HarmonyPatch(typeof(TableRow), "SelectMinion")]
    public static class TableRow_SelectMinion_Rovers_Patch
    {
        /// <summary>
        /// For a row backed by a live rover, the original is always skipped, even when the rover
        /// has no KSelectable or no select tool exists, so the proxy itself is never selected.
        /// </summary>
        public static bool Prefix(TableRow __instance)
        {
            RoverAssignablesProxy proxy =
                __instance.GetIdentity() as RoverAssignablesProxy;
            if (proxy == null || proxy.rover == null) return true;
            KSelectable sel = proxy.rover.GetComponent<KSelectable>();
            if (sel != null && SelectTool.Instance != null)
                SelectTool.Instance.Select(sel, false);
            return false;
        }
    }
}
