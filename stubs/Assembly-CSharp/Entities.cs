// Stand-in for Oxygen Not Included's entities and assets: prefabs, entity templates, elements, DLCs,
// the grid, anims, sprites, items, storage, recipes and fabricators, and the game's own entity configs
// (Scout Rover, duplicant, plant fiber); not the game's content.
using System;
using System.Collections.Generic;
using Klei.AI;
using UnityEngine;

public interface IEntityConfig
{
    GameObject CreatePrefab();
    void OnPrefabInit(GameObject inst);
    void OnSpawn(GameObject inst);
}

public interface IHasDlcRestrictions
{
    string[] GetRequiredDlcIds();
    string[] GetForbiddenDlcIds();
}

public static class DlcManager
{
    public const string EXPANSION1_ID = "EXPANSION1_ID";
    public static readonly string[] EXPANSION1 = { EXPANSION1_ID };
    public static bool IsExpansion1Active() { return GameHost.activeDlcs.Contains(EXPANSION1_ID); }
}

public static class Assets
{
    public static readonly List<GameObject> Prefabs = new List<GameObject>();
    public static readonly Dictionary<HashedString, KAnimFile> Anims = new Dictionary<HashedString, KAnimFile>();
    public static readonly Dictionary<HashedString, Sprite> Sprites = new Dictionary<HashedString, Sprite>();

    internal static void Clear()
    {
        Prefabs.Clear();
        Sprites.Clear();
    }

    /// <summary>Registers a prefab with the game's own sprite for it.</summary>
    public static void AddPrefab(GameObject prefab)
    {
        Tag tag = prefab.GetComponent<KPrefabID>().PrefabTag;
        Prefabs.RemoveAll(p => p.GetComponent<KPrefabID>().PrefabTag == tag);
        Prefabs.Add(prefab);
        // Registering also makes a sprite named after the tag plus "_ui", which GetSprite and
        // Def.GetUISprite then return; the game makes no sprite here and takes UI sprites from the
        // prefab's anim instead.
        Sprites[tag.Name] = new Sprite { name = tag.Name + "_ui" };
    }

    public static GameObject GetPrefab(Tag tag)
    {
        return Prefabs.Find(p => p.GetComponent<KPrefabID>().PrefabTag == tag);
    }

    public static KAnimFile GetAnim(HashedString name)
    {
        return Anims.TryGetValue(name, out KAnimFile anim) ? anim : null;
    }

    public static KAnimFile MakeAnim(string name, params string[] anims)
    {
        KAnimFile file = new KAnimFile { name = name, data = new KBatchGroupData(anims) };
        Anims[name] = file;
        return file;
    }

    public static Sprite GetSprite(Tag tag) { return GetSprite(new HashedString(tag.Name)); }

    public static Sprite GetSprite(HashedString tag)
    {
        return Sprites.TryGetValue(tag, out Sprite s) ? s : null;
    }
}

public static class Def
{
    public static Tuple<Sprite, Color> GetUISprite(Tag prefabID, string facadeID = "")
    {
        return new Tuple<Sprite, Color>(Assets.GetSprite(prefabID), Color.white);
    }

    /// <summary>
    /// The facade ID is dropped, so every facade gets the prefab's plain sprite, whereas the game
    /// shows the chosen facade's own art.
    /// </summary>
    public static Tuple<Sprite, Color> GetUISprite(object obj, string facadeID)
    {
        return GetUISprite(obj, "ui", false);
    }

    /// <summary>
    /// animName and centered are ignored and the tint is always white, so the sprite depends only
    /// on the tag found below; the game picks the named symbol of the item's anim.
    /// </summary>
    public static Tuple<Sprite, Color> GetUISprite(object item, string animName = "ui", bool centered = false)
    {
        Tag tag = item is GameObject go ? go.GetComponent<KPrefabID>().PrefabTag
            : item is KPrefabID id ? id.PrefabTag
            : item is ComplexRecipe r ? r.results[0].material
            : item is Tag t ? t : Tag.Invalid;
        return GetUISprite(tag, "");
    }
}

public static class EntityTemplates
{
    public enum CollisionShape { CIRCLE, RECTANGLE, POLYGONAL }

    public static GameObject CreateEntity(string id, string name, bool is_selectable = true)
    {
        GameObject go = new GameObject(name);
        KPrefabID kpid = go.AddComponent<KPrefabID>();
        kpid.PrefabTag = id;
        if (is_selectable) go.AddComponent<KSelectable>();
        return go;
    }

    /// <summary>
    /// Only the id, name, extra tags, element, mass, anim file and pickup flag are used; the
    /// description, initial anim, scene layer, collision shape and size, unit mass and sort order
    /// are dropped, whereas the game's template sets these up, a collider included.
    /// </summary>
    public static GameObject CreateLooseEntity(string id, string name, string desc, float mass, bool unitMass, KAnimFile anim,
        string initialAnim, Grid.SceneLayer sceneLayer, CollisionShape collisionShape, float width = 1f, float height = 1f,
        bool isPickupable = false, int sortOrder = 0, SimHashes element = SimHashes.Creature, List<Tag> additionalTags = null)
    {
        GameObject go = CreateEntity(id, name);
        KPrefabID kpid = go.GetComponent<KPrefabID>();
        if (additionalTags != null) foreach (Tag t in additionalTags) kpid.AddTag(t);
        PrimaryElement pe = go.AddComponent<PrimaryElement>();
        pe.ElementID = element;
        pe.Mass = mass;
        KBatchedAnimController kbac = go.AddComponent<KBatchedAnimController>();
        if (anim != null) kbac.AnimFiles = new[] { anim };
        if (isPickupable) go.AddComponent<Pickupable>();
        return go;
    }
}

public static class Grid
{
    /// <summary>
    /// Fixed at 256 here, so cell numbers assume a 256-wide map, while the game sets the width from
    /// the loaded world; for example, (3, 2) gives cell 2 * 256 + 3 = 515 and CellToXY turns 515
    /// back into (3, 2).
    /// </summary>
    public const int WidthInCells = 256;
    public enum SceneLayer { NoLayer = -2, Ore = 8, Creatures = 12, FXFront = 26 }

    public static int XYToCell(int x, int y) { return y * WidthInCells + x; }
    public static int PosToCell(Vector3 pos) { return XYToCell((int)Math.Floor(pos.x), (int)Math.Floor(pos.y)); }
    public static int PosToCell(GameObject go) { return PosToCell(go.transform.position); }

    public static void CellToXY(int cell, out int x, out int y)
    {
        x = cell % WidthInCells;
        y = cell / WidthInCells;
    }
}

public class Element
{
    public SimHashes id;
    public Tag tag;
    public bool disabled;
    public Tag materialCategory;
    public float highTemp;
    public State state;
    public enum State { Gas, Liquid, Solid }

    public bool IsSolid { get { return state == State.Solid; } }
    /// <summary>
    /// Only the material category is compared here, where the game's Element.HasTag also checks the
    /// element's other tags.
    /// </summary>
    public bool HasTag(Tag tag) { return materialCategory == tag; }
}

public static class ElementLoader
{
    public static List<Element> elements = new List<Element>();

    static void Add(SimHashes id, Element.State state, Tag category, float highTemp, bool disabled = false)
    {
        elements.Add(new Element { id = id, tag = id.CreateTag(), state = state, materialCategory = category, highTemp = highTemp, disabled = disabled });
    }

    /// <summary>A few elements, some passing and some failing the mod's refined-metal filter; each solid gets an ore prefab.</summary>
    internal static void Load()
    {
        elements.Clear();
        foreach (SimHashes id in new[] { SimHashes.Iron, SimHashes.Copper, SimHashes.Gold, SimHashes.Lead, SimHashes.Aluminum,
            SimHashes.Cobalt, SimHashes.Steel, SimHashes.Tungsten, SimHashes.Niobium, SimHashes.TempConductorSolid })
            Add(id, Element.State.Solid, GameTags.RefinedMetal, 1500f);
        Add(SimHashes.Nickel, Element.State.Solid, GameTags.RefinedMetal, 1700f, true);
        Add(SimHashes.MoltenGold, Element.State.Liquid, GameTags.RefinedMetal, 4000f);
        Add(SimHashes.SolidMercury, Element.State.Solid, GameTags.RefinedMetal, 234f);
        Add(SimHashes.DepletedUranium, Element.State.Solid, GameTags.RefinedMetal, 1405f);
        Add(SimHashes.SandStone, Element.State.Solid, "Sedimentary", 1200f);
        Add(SimHashes.Vacuum, Element.State.Gas, Tag.Invalid, 0f);
        Add(SimHashes.Creature, Element.State.Solid, Tag.Invalid, 10000f);
        Add(SimHashes.Unobtanium, Element.State.Solid, Tag.Invalid, 10000f);
        foreach (Element e in elements)
            if (e.IsSolid)
                Assets.AddPrefab(EntityTemplates.CreateLooseEntity(e.tag.Name, e.tag.Name, "", 1f, false, null, "object",
                    Grid.SceneLayer.Ore, EntityTemplates.CollisionShape.RECTANGLE, 1f, 1f, true, 0, e.id, null));
    }

    public static Element GetElement(Tag tag) { return elements.Find(e => e.tag == tag); }
}

public class PrimaryElement : KMonoBehaviour
{
    public SimHashes ElementID { get; set; } = SimHashes.Creature;
    public float Temperature { get; set; } = 293.15f;
    public float Mass { get; set; } = 1f;
}

public class Pickupable : KMonoBehaviour
{
    public Storage storage;
}

public class Storage : KMonoBehaviour
{
    public List<GameObject> items = new List<GameObject>();

    public void Store(GameObject go)
    {
        items.Add(go);
        go.GetComponent<Pickupable>().storage = this;
        go.Trigger(856640610, this);
    }

    public void Drop(GameObject go)
    {
        items.Remove(go);
        go.GetComponent<Pickupable>().storage = null;
        go.transform.position = transform.position;
        go.Trigger(856640610, null);
    }
}

public class Butcherable : KMonoBehaviour { }

public class Operational : KMonoBehaviour
{
    public bool IsOperational { get; set; } = true;
}

public class SymbolOverrideController : KMonoBehaviour
{
    public List<string> overrides = new List<string>();
    public void RemoveAllSymbolOverrides(int priority = 0) { overrides.Clear(); }
}

public class KAnimFile : UnityEngine.Object
{
    public KBatchGroupData data;
}

public class KAnim
{
    public enum PlayMode { Loop, Once, Paused }

    public class Anim
    {
        public string name;
        public HashedString hash;
        public float totalTime = 1f;
        public Anim(string name) { this.name = name; hash = name; }
    }
}

public class KBatchGroupData
{
    public List<KAnim.Anim> anims { get; private set; } = new List<KAnim.Anim>();

    public KBatchGroupData(params string[] names) { foreach (string n in names) anims.Add(new KAnim.Anim(n)); }

    public KAnim.Anim GetAnim(int anim) { return anims[anim]; }
}

public class KAnimControllerBase : KMonoBehaviour, IRenderEveryTick
{
    public event System.Action<HashedString> onAnimComplete;
    public HashedString currentAnim;
    public KAnim.PlayMode mode;
    public float elapsed;
    public bool playing;
    public Queue<HashedString> animQueue = new Queue<HashedString>();
    protected KAnimFile[] animFiles = new KAnimFile[0];

    public KAnimFile[] AnimFiles { get { return animFiles; } set { animFiles = value; } }

    KAnim.Anim Find(HashedString anim_name)
    {
        foreach (KAnimFile file in animFiles)
            if (file != null && file.data != null)
                for (int i = 0; i < file.data.anims.Count; i++)
                    if (file.data.GetAnim(i).hash == anim_name) return file.data.GetAnim(i);
        return null;
    }

    public bool HasAnimation(HashedString anim_name) { return Find(anim_name) != null; }

    /// <summary>
    /// speed and time_offset are ignored, so each anim starts at time zero and RenderEveryTick
    /// advances it by the raw tick, unlike the game's controller, which applies both.
    /// </summary>
    public void Play(HashedString anim_name, KAnim.PlayMode mode = KAnim.PlayMode.Once, float speed = 1f, float time_offset = 0f)
    {
        animQueue.Clear();
        Start(anim_name, mode);
    }

    public void Queue(HashedString anim_name, KAnim.PlayMode mode = KAnim.PlayMode.Once, float speed = 1f, float time_offset = 0f)
    {
        if (playing) animQueue.Enqueue(anim_name);
        else Start(anim_name, mode);
    }

    void Start(HashedString anim_name, KAnim.PlayMode mode)
    {
        currentAnim = anim_name;
        this.mode = mode;
        elapsed = 0f;
        playing = true;
    }

    /// <summary>A Once anim ends after its length (a missing one at once): the next queued one starts, or the queue completes.</summary>
    public void RenderEveryTick(float dt)
    {
        if (!playing || mode == KAnim.PlayMode.Loop) return;
        KAnim.Anim anim = Find(currentAnim);
        elapsed += dt;
        if (anim != null && elapsed < anim.totalTime) return;
        HashedString done = currentAnim;
        playing = false;
        onAnimComplete?.Invoke(done);
        if (animQueue.Count > 0) Start(animQueue.Dequeue(), KAnim.PlayMode.Once);
        else gameObject.Trigger(-1061186183);
    }
}

public class KBatchedAnimController : KAnimControllerBase
{
    public float animScale = 0.005f;
    public bool isVisible = true;

    public void SetVisiblity(bool is_visible) { isVisible = is_visible; }
    public void SwapAnims(KAnimFile[] anims) { animFiles = anims; }
}

public class ComplexRecipe
{
    public enum RecipeNameDisplay { Ingredient, Result, IngredientToResult }

    public class RecipeElement
    {
        public Tag material;
        public float amount;
        public RecipeElement(Tag material, float amount) { this.material = material; this.amount = amount; }
    }

    public string id;
    public RecipeElement[] ingredients;
    public RecipeElement[] results;
    public float time;
    public string description;
    public RecipeNameDisplay nameDisplay;
    public List<Tag> fabricators;
    public int sortOrder;
    public HashedString recipeGroup;
    public string recipeCategoryID;

    public ComplexRecipe(string id, RecipeElement[] ingredients, RecipeElement[] results)
    {
        this.id = id;
        this.ingredients = ingredients;
        this.results = results;
        ComplexRecipeManager.Get().recipes.Add(this);
    }

    public Sprite GetUIIcon() { return Def.GetUISprite(results[0].material, "").Item1; }
}

public class ComplexRecipeManager
{
    static ComplexRecipeManager instance = new ComplexRecipeManager();
    public List<ComplexRecipe> recipes = new List<ComplexRecipe>();
    public static ComplexRecipeManager Get() { return instance; }
    public ComplexRecipe GetRecipe(string id) { return recipes.Find(r => r.id == id); }
}

public class ComplexFabricator : KMonoBehaviour
{
    Dictionary<string, int> recipeQueueCounts = new Dictionary<string, int>();
    int openOrderCount;

    public void SetRecipeQueueCount(ComplexRecipe recipe, int count)
    {
        recipeQueueCounts[recipe.id] = count;
        openOrderCount += count;
    }

    public int GetRemainingQueueCount(ComplexRecipe recipe) { return recipeQueueCounts[recipe.id]; }

    /// <summary>Finishes one order of the recipe: spawns its results and closes the order.</summary>
    public List<GameObject> CompleteWorkingOrder(ComplexRecipe recipe)
    {
        List<GameObject> products = SpawnOrderProduct(recipe);
        if (recipeQueueCounts.ContainsKey(recipe.id)) recipeQueueCounts[recipe.id]--;
        openOrderCount--;
        Debug.Assert(openOrderCount >= 0, "openOrderCount invalid");
        return products;
    }

    public List<GameObject> SpawnOrderProduct(ComplexRecipe recipe)
    {
        List<GameObject> products = new List<GameObject>();
        foreach (ComplexRecipe.RecipeElement result in recipe.results)
        {
            GameObject go = GameUtil.KInstantiate(Assets.GetPrefab(result.material), transform.position, Grid.SceneLayer.Ore);
            go.SetActive(true);
            products.Add(go);
        }
        return products;
    }
}

public class CraftingTableConfig
{
    /// <summary>The Crafting Table's recipes; the game's own are left out of this stand-in.</summary>
    public void ConfigureRecipes() { }
}

public class ScoutRoverConfig : IEntityConfig, IHasDlcRestrictions
{
    public const string ID = "ScoutRover";

    public string[] GetRequiredDlcIds() { return DlcManager.EXPANSION1; }
    public string[] GetForbiddenDlcIds() { return null; }

    public GameObject CreatePrefab()
    {
        GameObject go = EntityTemplates.CreateEntity(ID, "Rover");
        go.AddComponent<PrimaryElement>().ElementID = SimHashes.Steel;
        Modifiers modifiers = go.AddComponent<Modifiers>();
        modifiers.initialTraits.Add("ScoutRoverBaseTrait");
        modifiers.initialAmounts.Add("InternalChemicalBattery");
        go.AddComponent<Traits>();
        go.AddComponent<ChoreConsumer>();
        go.AddComponent<ChoreDriver>();
        Navigator nav = go.AddComponent<Navigator>();
        nav.NavGridName = "RobotNavGrid";
        nav.ValidNavTypes = new HashSet<NavType> { NavType.Floor };
        go.AddComponent<KBatchedAnimController>().AnimFiles = new[] { Assets.MakeAnim("scout_bot_kanim", "idle_loop", "hover", "ui", "walk_loop") };
        go.AddComponent<Butcherable>();
        go.AddComponent<Brain>();
        go.AddComponent<RobotAi>();
        go.AddComponent<WorkerBase>();
        return go;
    }

    public void OnPrefabInit(GameObject inst) { }
    public void OnSpawn(GameObject inst) { }
}

public class MinionConfig : IEntityConfig
{
    public const string ID = "Minion";

    public GameObject CreatePrefab()
    {
        GameObject go = EntityTemplates.CreateEntity(ID, "Duplicant");
        go.GetComponent<KPrefabID>().AddTag("DuplicantMinion");
        go.AddComponent<PrimaryElement>();
        go.AddComponent<Modifiers>().initialAttributes.AddRange(TUNING.DUPLICANTSTATS.ALL_ATTRIBUTES);
        go.AddComponent<Traits>();
        go.AddComponent<MinionResume>();
        go.AddComponent<ChoreConsumer>();
        go.AddComponent<ChoreDriver>();
        Navigator nav = go.AddComponent<Navigator>();
        nav.NavGridName = "MinionNavGrid";
        nav.ValidNavTypes = new HashSet<NavType> { NavType.Floor, NavType.Ladder, NavType.Tube, NavType.Teleport };
        go.AddComponent<KBatchedAnimController>().AnimFiles = new[] { Assets.MakeAnim("body_comp_default_kanim", "idle_loop", "ui") };
        go.AddComponent<UserNameable>();
        go.AddComponent<Schedulable>();
        go.AddComponent<WorkerBase>();
        go.AddComponent<Brain>();
        go.AddComponent<MinionIdentity>();
        go.AddComponent<FaceGraph>();
        return go;
    }

    public void OnPrefabInit(GameObject inst) { }
    public void OnSpawn(GameObject inst) { }
}

public class PlantFiberConfig : IEntityConfig
{
    public const string ID = "PlantFiber";

    public GameObject CreatePrefab()
    {
        return EntityTemplates.CreateLooseEntity(ID, "Plant Fiber", "", 1f, false, null, "object", Grid.SceneLayer.Ore,
            EntityTemplates.CollisionShape.RECTANGLE, 1f, 1f, true, 0, SimHashes.Creature, null);
    }

    public void OnPrefabInit(GameObject inst) { }
    public void OnSpawn(GameObject inst) { }
}
