/*
 * Defines the mod's options, the Scout Rover Kit item and the components that let a kit become a
 * working Scout Rover. Settings come from PLib: Cached keeps one copy that is cleared on each
 * Game.OnPrefabInit, while the cap and spawn-time auto-deploy checks read Fresh every time.
 * ScoutRoverKitConfig builds the kit prefab, points its sprite fields at the custom icon and adds
 * two components. ScoutRoverKitComp offers a Deploy button and can deploy a loose kit on its own,
 * replacing it with a ScoutRover prefab that takes the kit's element and temperature.
 * CustomSpriteFollower draws the icon above the kit while it is out of storage, since the kit
 * hides its own anim.
 */
using System;
using System.Reflection;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Database;
using PeterHan.PLib.Options;
using Newtonsoft.Json;

namespace SuperRover
{
    /// <summary>
    /// Only properties marked JsonProperty are written to config.json. The constructor's values are
    /// what Fresh returns when ReadSettings gives null.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [ModInfo("https://github.com/Zalmeno/SuperRover", "Super Rover Options")]
    [ConfigFile("config.json", true, true)]
    [RestartRequired]
    public class Config
    {
        // Every rover permission is on by default. The kit also needs the Rover Recipe enabled below.
        [Option("Remove Building Restrictions", "Allows Rovers to build rockets and other advanced buildings restricted to duplicants.")]
        [JsonProperty]
        public bool RemoveBuildingRestrictions { get; set; }

        /// <summary>
        /// The third Option argument places the setting under that category heading in the options
        /// screen.
        /// </summary>
        [Option("Allow Research", "Allows Rovers to operate Research Stations and telescopes.", "Chore Settings")]
        [JsonProperty]
        public bool AllowResearch { get; set; }

        [Option("Allow Cooking", "Allows Rovers to work at grills and gas ranges.", "Chore Settings")]
        [JsonProperty]
        public bool AllowCooking { get; set; }

        [Option("Allow Operating Machinery", "Allows Rovers to use power wheels, refineries, and other machines.", "Chore Settings")]
        [JsonProperty]
        public bool AllowOperating { get; set; }

        [JsonProperty]
        [Option("Enable Rover Crafting Recipe", "Uncheck to remove the Rover Kit from the Crafting Table menu.", "Feature Settings")]
        public bool EnableRoverRecipe { get; set; }

        [JsonProperty]
        [Option("Infinite Battery", "If enabled, Rovers will never drain their internal chemical battery.", "Feature Settings")]
        public bool InfiniteBattery { get; set; }

        /// <summary>
        /// Limit holds the value between -1 and 50. IsPopulationLimitReached treats -1 as no cap,
        /// and 0 blocks every deploy because the rover count is never below 0.
        /// </summary>
        [Option("Max Rovers (total, -1 = unlimited)", "Sets a colony-wide cap on working Scout Rovers, all planets together. Kits do not deploy past it.", "Feature Settings")]
        [JsonProperty]
        [PeterHan.PLib.Options.Limit(-1, 50)]
        public int MaxRovers { get; set; }

        [Option("Auto Deploy Kit", "If enabled, a Scout Rover Kit deploys itself when it lands loose (crafted, dropped or unloaded). Kits in storage stay packed.", "Feature Settings")]
        [JsonProperty]
        public bool AutoDeployKit { get; set; }

        /// <summary>
        /// Filled on the first read of Cached and cleared by Reset. Until a reset, every Cached
        /// read returns the same object, so changed settings only show through Cached after the
        /// next game load.
        /// </summary>
        private static Config cached;
        public static Config Cached
        {
            get
            {
                if (cached == null) cached = Fresh;
                return cached;
            }
        }

        /// <summary>
        /// Reads the settings again on every access, so callers always see the saved file's current
        /// values.
        /// </summary>
        public static Config Fresh
        {
            get { return POptions.ReadSettings<Config>() ?? new Config(); }
        }

        public static void Reset()
        {
            cached = null;
        }

        public Config()
        {
            RemoveBuildingRestrictions = true;
            AllowResearch = true;
            AllowCooking = true;
            AllowOperating = true;
            EnableRoverRecipe = true;
            InfiniteBattery = false;
            MaxRovers = 10;
            AutoDeployKit = false;
        }
    }

    [HarmonyPatch(typeof(Game), "OnPrefabInit")]
    public class Game_OnPrefabInit_ConfigReset_Patch
    {
        /// <summary>
        /// Runs after Game.OnPrefabInit, so the next Config.Cached read reloads settings. Sprite
        /// registration is repeated here because it only takes effect once both the icon and
        /// Assets.Sprites exist.
        /// </summary>
        public static void Postfix()
        {
            Config.Reset();

            // Rover-kind trait groups.
            ModUtil.ApplyRoverTraitGroups();
            
            AssetLoader.UpdateAssetSprites();
        }
    }

    /// <summary>
    /// GetRequiredDlcIds ties the kit to EXPANSION1, the content that DeployRover needs for its
    /// ScoutRover prefab.
    /// </summary>
    public class ScoutRoverKitConfig : IEntityConfig, IHasDlcRestrictions
    {
        public const string ID = "ScoutRoverKit";

        public string[] GetDlcIds() { return null; }
        public string[] GetRequiredDlcIds() { return DlcManager.EXPANSION1; }
        public string[] GetForbiddenDlcIds() { return null; }
        public string[] GetAnyRequiredDlcIds() { return null; }

        public GameObject CreatePrefab()
        {
            // Loads and caches the icon before the prefab is built, so OnPrefabInit and the
            // follower get the cached sprite.
            AssetLoader.LoadCustomSprite();
            
            // Each fallback anim is tried only when the previous lookup returned null.
            // ScoutRoverKitComp hides this anim every frame.
            KAnimFile anim = Assets.GetAnim("microchip_kanim");
            if (anim == null) anim = Assets.GetAnim("oxygen_mask_kanim");
            if (anim == null) anim = Assets.GetAnim("glass_kanim");

            GameObject prefab = EntityTemplates.CreateLooseEntity(
                ID,
                "Scout Rover Kit",
                "A compact assembly kit that deploys into a Scout Rover.",
                100f,
                true,
                anim,  // use the loaded anim
                "object",
                Grid.SceneLayer.FXFront,
                EntityTemplates.CollisionShape.RECTANGLE,
                0.8f,
                0.4f,
                true,
                0,
                SimHashes.Creature,
                new List<Tag> { GameTags.IndustrialProduct }
            );
            return prefab;
        }

        public void OnPrefabInit(GameObject inst)
        {
            // AddOrGet returns an existing component instead of adding a second one.
            inst.AddOrGet<ScoutRoverKitComp>();
            
            KPrefabID kPrefabID = inst.GetComponent<KPrefabID>();
            if (kPrefabID != null)
            {
                // Every Sprite-typed instance field of KPrefabID, public or private, gets the
                // custom icon. A write that throws is skipped, so the other fields are still set.
                // When no icon loaded, the value written is null.
                FieldInfo[] fields = typeof(KPrefabID).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (var f in fields) {
                    if (f.FieldType == typeof(Sprite)) {
                        try { f.SetValue(kPrefabID, AssetLoader.LoadCustomSprite()); }
                        catch (Exception) { }
                    }
                }
            }
            // Adds the floor icon that stands in for the hidden anim.
            inst.AddOrGet<CustomSpriteFollower>();
        }

        public void OnSpawn(GameObject inst)
        {
        }
    }

    public class ScoutRoverKitComp : KMonoBehaviour
    {
        /// <summary>
        /// The handlers are static and receive the component as an argument, so one delegate
        /// instance serves every kit.
        /// </summary>
        private static readonly EventSystem.IntraObjectHandler<ScoutRoverKitComp> OnRefreshUserMenuDelegate =
            new EventSystem.IntraObjectHandler<ScoutRoverKitComp>(delegate (ScoutRoverKitComp comp, object data) { comp.OnRefreshUserMenu(data); });

        private static readonly EventSystem.IntraObjectHandler<ScoutRoverKitComp> OnStoreDelegate =
            new EventSystem.IntraObjectHandler<ScoutRoverKitComp>(delegate (ScoutRoverKitComp comp, object data) { comp.OnStore(data); });

        protected override void OnSpawn()
        {
            base.OnSpawn();
            // Both handlers are registered under numeric event ids, and OnCleanUp removes them
            // with the same ids.
            Subscribe(493375141, OnRefreshUserMenuDelegate);
            Subscribe(856640610, OnStoreDelegate);
            // A kit spawned after a settings change follows the saved value here, while OnStore
            // reads Config.Cached.
            if (Config.Fresh.AutoDeployKit) StartCoroutine(AutoDeployRoutine());
        }

        // OnStore with null data means the kit left storage
        private void OnStore(object data)
        {
            if (data == null && Config.Cached.AutoDeployKit)
                StartCoroutine(AutoDeployRoutine());
        }

        private System.Collections.IEnumerator AutoDeployRoutine()
        {
            // After 1.5 seconds the checks use the kit's state at that moment: the kit must still
            // exist, the cap must not be reached, and it must not be in storage. A kit with no
            // Pickupable counts as not stored and deploys.
            yield return new WaitForSeconds(1.5f);
            if (this != null && gameObject != null && !IsPopulationLimitReached())
            {
                Pickupable p = GetComponent<Pickupable>();
                bool stored = p != null && p.storage != null;
                if (!stored) DeployRover();
            }
        }
        
        // Hide the kit's own anim; the floor icon stands in for it.
        private void LateUpdate()
        {
            // LateUpdate runs every frame after Update, so the anim is hidden again however often
            // something else shows it.
            KBatchedAnimController controller = GetComponent<KBatchedAnimController>();
            if (controller != null) controller.SetVisiblity(false);
        }

        protected override void OnCleanUp()
        {
            Unsubscribe(493375141, OnRefreshUserMenuDelegate);
            Unsubscribe(856640610, OnStoreDelegate);
            base.OnCleanUp();
        }

        private void OnRefreshUserMenu(object data)
        {
            // At the cap, the menu shows a Max reached button with no click action in place of
            // Deploy.
            if (IsPopulationLimitReached())
            {
                Game.Instance.userMenu.AddButton(base.gameObject, new KIconButtonMenu.ButtonInfo("action_cancel", "Max reached", null, global::Action.NumActions, null, null, null, "Update the mod options to deploy more rovers.", true), 1f);
                return;
            }
            Game.Instance.userMenu.AddButton(base.gameObject, new KIconButtonMenu.ButtonInfo("action_empty_contents", "Deploy Rover", new System.Action(this.OnDeployClicked), global::Action.NumActions, null, null, null, "Deploy this kit into a Scout Rover", true), 1f);
        }

        private void OnDeployClicked()
        {
            DeployRover();
        }

        /// <summary>Working Scout Rovers across all worlds, from Components.LiveRobotsIdentities.</summary>
        public static int WorkingRovers()
        {
            // Counts live robot identities whose object ModUtil.IsRover accepts and skips null
            // entries. For example, three robots of which two pass IsRover give 2.
            int n = 0;
            foreach (RobotAi.Instance robot in Components.LiveRobotsIdentities.Items)
            {
                if (robot == null || robot.gameObject == null) continue;
                if (ModUtil.IsRover(robot.gameObject)) n++;
            }
            return n;
        }

        public bool IsPopulationLimitReached()
        {
            try
            {
                // With MaxRovers 10, ten working rovers return true and nine return false, and -1
                // never limits. Any exception counts as not reached, so deploying goes ahead.
                int max = Config.Fresh.MaxRovers;
                if (max <= -1) return false;
                return WorkingRovers() >= max;
            }
            catch { return false; }
        }

        public void DeployRover()
        {
            try
            {
                // The cap is checked again at deploy time because the menu button may have been
                // built while there was still room.
                if (IsPopulationLimitReached())
                {
                    Debug.LogWarning($"[SuperRover] Deployment blocked: Max Rover limit ({Config.Fresh.MaxRovers}) reached.");
                    return;
                }

                Vector3 pos = base.transform.position;

                // The rover prefab is looked up by tag on every deploy, and a null result means
                // the game defines no Scout Rover.
                GameObject prefab = Assets.GetPrefab((Tag)"ScoutRover");
                if (prefab == null)
                {
                    // Rovers only exist with Spaced Out!; without it there is nothing to deploy.
                    Debug.LogWarning("[SuperRover] Deploy: the game has no Scout Rover (it needs Spaced Out!)");
                    return;
                }

                // The rover appears at the kit's position on the Creatures layer. It is only
                // activated after its element has been set.
                GameObject go = GameUtil.KInstantiate(prefab, pos, Grid.SceneLayer.Creatures);
                if (go != null)
                {
                    // Carry the kit's element and temperature over to the rover,
                    // unless the kit is Unobtanium or Vacuum.
                    PrimaryElement kitEl = base.GetComponent<PrimaryElement>();
                    PrimaryElement roverEl = go.GetComponent<PrimaryElement>();
                    if (kitEl != null && roverEl != null
                        && kitEl.ElementID != SimHashes.Unobtanium
                        && kitEl.ElementID != SimHashes.Vacuum)
                    {
                        roverEl.ElementID = kitEl.ElementID;
                        roverEl.Temperature = kitEl.Temperature;
                    }

                    go.SetActive(true);
                }
                
                // Reached whenever a prefab was found, so the kit is used up here. The early
                // returns above leave the kit in the world.
                Util.KDestroyGameObject(base.gameObject);
            }
            catch (Exception e) { Debug.LogWarning($"[SuperRover] DeployRover failed: {e}"); }
        }
    }

    /// <summary>
    /// Keeps a separate SpriteRenderer object that shows the kit icon and follows the kit each
    /// render tick while the kit is loose.
    /// </summary>
    public class CustomSpriteFollower : KMonoBehaviour, IRenderEveryTick
    {
        private GameObject detachedObject;
        private SpriteRenderer renderer;
        private Pickupable pickupable;

        protected override void OnSpawn()
        {
            base.OnSpawn();
            // The Pickupable is read once at spawn and used every tick to check for storage.
            pickupable = base.GetComponent<Pickupable>();
            
            // Separate object that carries the floor icon
            detachedObject = new GameObject("SuperRoverFloorIcon");
            renderer = detachedObject.AddComponent<SpriteRenderer>();
            renderer.sprite = AssetLoader.LoadCustomSprite();
            
            renderer.sortingLayerName = "Default";
            renderer.sortingOrder = 1;
            
            // Sprite.Create uses 100 pixels per unit by default. A 256-pixel-wide icon would be
            // 2.56 units wide, and 0.512 after this 0.2 scale.
            detachedObject.transform.localScale = new Vector3(0.2f, 0.2f, 1.0f);
        }

        public void RenderEveryTick(float dt)
        {
            // Before OnSpawn has run, or after the icon object is gone, ticks do nothing.
            if (detachedObject == null) return;

            // Loose means a Pickupable exists and has no storage. Without a Pickupable the icon
            // stays hidden.
            bool isLoose = pickupable != null && pickupable.storage == null;

            // Enabled is only written when it changes.
            if (renderer.enabled != isLoose)
            {
                renderer.enabled = isLoose;
            }

            if (isLoose)
            {
                Vector3 pos = transform.position;
                // The icon sits 0.2 units above the kit at the kit's own depth.
                detachedObject.transform.position = new Vector3(pos.x, pos.y + 0.2f, pos.z);
            }
        }

        protected override void OnCleanUp()
        {
            // The icon object is not a child of the kit, so it has to be destroyed here or it
            // would stay in the scene.
            if (detachedObject != null) Util.KDestroyGameObject(detachedObject);
            base.OnCleanUp();
        }
    }

    public class ScoutRoverCountComp : KMonoBehaviour
    {
        /// <summary>
        /// Shared across every object with this component: raised on spawn, lowered on clean-up,
        /// and never reset by game load.
        /// </summary>
        public static int Count = 0;
        protected override void OnSpawn() { base.OnSpawn(); Count++; }
        protected override void OnCleanUp() { base.OnCleanUp(); Count--; }
    }
}
