// Stand-in for the game's host part (Oxygen Not Included's loader, scene and clock), not the game:
// loads mods, starts a game (Db, prefabs, recipes, Game), runs object lifecycles, the clock and the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

public static class GameHost
{
    public static readonly List<string> log = new List<string>();
    public static readonly List<Assembly> modAssemblies = new List<Assembly>();
    public static readonly List<string> activeDlcs = new List<string> { "EXPANSION1_ID" };
    internal static readonly List<KMonoBehaviour> live = new List<KMonoBehaviour>();
    internal static readonly List<UnityEngine.Coroutine> coroutines = new List<UnityEngine.Coroutine>();
    public static float time;
    static long ticks;
    static readonly Dictionary<Type, MethodInfo> lateUpdates = new Dictionary<Type, MethodInfo>();

    /// <summary>Loads a mod as the game does: creates its UserMod2 and calls OnLoad.</summary>
    public static void LoadMod(Type userMod, string harmonyId)
    {
        KMod.UserMod2 mod = (KMod.UserMod2)Activator.CreateInstance(userMod);
        mod.OnLoad(new Harmony(harmonyId));
    }

    /// <summary>Starts a new game: database, prefabs, building configs and the Game object.</summary>
    public static void StartGame()
    {
        foreach (KMonoBehaviour k in new List<KMonoBehaviour>(live))
            if (!k.destroyed) Util.KDestroyGameObject(k.gameObject);
        live.Clear();
        coroutines.Clear();
        Components.Clear();
        Assets.Clear();
        ComplexRecipeManager.Get().recipes.Clear();
        Game.Instance = null;
        time = 0f;
        ticks = 0;
        new Db().Initialize();
        ChorePreconditions.instance = new ChorePreconditions();
        ElementLoader.Load();
        Pathfinding.Instance = new Pathfinding();
        GridRestrictionSerializer.Instance = new GridRestrictionSerializer();
        ClusterManager.Instance = new ClusterManager();
        List<Type> configs = new List<Type>();
        foreach (Type t in typeof(GameHost).Assembly.GetTypes()) configs.Add(t);
        foreach (Assembly a in modAssemblies) configs.AddRange(AccessTools.GetTypesFromAssembly(a));
        foreach (Type t in configs)
            if (typeof(IEntityConfig).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                RegisterConfig((IEntityConfig)Activator.CreateInstance(t));
        new CraftingTableConfig().ConfigureRecipes();
        GameObject game = new GameObject("Game");
        game.AttachComponent(new Game());
        game.SetActive(true);
        SelectTool.Instance = new SelectTool();
    }

    static void RegisterConfig(IEntityConfig config)
    {
        if (config is IHasDlcRestrictions r && r.GetRequiredDlcIds() != null)
            foreach (string dlc in r.GetRequiredDlcIds())
                if (!activeDlcs.Contains(dlc)) return;
        GameObject prefab = config.CreatePrefab();
        if (prefab == null) return;
        config.OnPrefabInit(prefab);
        KPrefabID id = prefab.GetComponent<KPrefabID>();
        id.prefabSpawnFn = config.OnSpawn;
        Assets.AddPrefab(prefab);
    }

    /// <summary>Spawns a prefab at a position and activates it.</summary>
    public static GameObject Spawn(Tag tag, Vector3 position)
    {
        GameObject go = GameUtil.KInstantiate(Assets.GetPrefab(tag), position, Grid.SceneLayer.Creatures);
        go.SetActive(true);
        return go;
    }

    /// <summary>The live objects spawned from the prefab with this tag.</summary>
    public static List<GameObject> Find(Tag tag)
    {
        List<GameObject> found = new List<GameObject>();
        foreach (KMonoBehaviour k in live)
            if (k is KPrefabID id && !id.destroyed && id.PrefabTag == tag) found.Add(id.gameObject);
        return found;
    }

    /// <summary>Kills a creature or robot: the Dead tag and the died event.</summary>
    public static void Kill(GameObject go)
    {
        go.GetComponent<KPrefabID>().AddTag(GameTags.Dead);
        go.Trigger(1623392196);
    }

    /// <summary>Advances the clock by whole ticks of 1/60 s.</summary>
    public static void Run(float seconds)
    {
        int n = (int)Math.Round(seconds * 60f);
        const float dt = 1f / 60f;
        for (int i = 0; i < n; i++)
        {
            ticks++;
            time += dt;
            foreach (KMonoBehaviour k in new List<KMonoBehaviour>(live))
            {
                if (k.destroyed || !k.gameObject.activeSelf) continue;
                if (k is Navigator nav) nav.SimEveryTick(dt);
                if (ticks % 12 == 0 && k is ISim200ms s200) s200.Sim200ms(0.2f);
                if (ticks % 60 == 0 && k is ISim1000ms s1000) s1000.Sim1000ms(1f);
                if (ticks % 240 == 0 && k is ISim4000ms s4000) s4000.Sim4000ms(4f);
                if (k.destroyed) continue;
                if (k is IRenderEveryTick r) r.RenderEveryTick(dt);
                // Here each object's LateUpdate runs right after that object's own tick calls,
                // before the next object's. Unity calls LateUpdate only once every Update of the
                // frame is done. The method is found by name through reflection and cached per
                // type in lateUpdates.
                MethodInfo late = LateUpdateOf(k.GetType());
                if (late != null && !k.destroyed) late.Invoke(k, null);
            }
            // Coroutines resume here after every object's tick and LateUpdate, while Unity resumes
            // them before LateUpdate. A coroutine whose owner is deactivated keeps running here,
            // while Unity stops it.
            foreach (UnityEngine.Coroutine c in new List<UnityEngine.Coroutine>(coroutines))
                if (c.owner.destroyed) coroutines.Remove(c);
                else if (time >= c.wakeTime && !Step(c)) coroutines.Remove(c);
        }
    }

    static MethodInfo LateUpdateOf(Type t)
    {
        if (!lateUpdates.TryGetValue(t, out MethodInfo m))
            lateUpdates[t] = m = AccessTools.Method(t, "LateUpdate");
        return m;
    }

    /// <summary>Runs a coroutine to its next yield; false when it has ended.</summary>
    internal static bool Step(UnityEngine.Coroutine c)
    {
        if (!c.routine.MoveNext()) return false;
        c.wakeTime = time + (c.routine.Current is WaitForSeconds w ? w.seconds : 0f);
        return true;
    }
}

public static class Debug
{
    static void Write(string level, object message)
    {
        string line = level + (message != null ? message.ToString() : "null");
        GameHost.log.Add(line);
        Console.WriteLine(line);
    }

    public static void Log(object message) { Write("[INFO] ", message); }
    public static void LogWarning(object message) { Write("[WARNING] ", message); }
    public static void LogError(object message) { Write("[ERROR] ", message); }

    public static void Assert(bool condition, object message)
    {
        if (!condition) Write("[ASSERT] ", message);
    }
}

namespace KMod
{
    /// <summary>Stand-in of the game's mod base class.</summary>
    public class UserMod2
    {
        public Assembly assembly { get { return GetType().Assembly; } }

        public virtual void OnLoad(Harmony harmony)
        {
            if (!GameHost.modAssemblies.Contains(assembly)) GameHost.modAssemblies.Add(assembly);
            harmony.PatchAll(assembly);
        }
    }
}
