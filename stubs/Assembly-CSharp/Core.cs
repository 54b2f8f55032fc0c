// Stand-in for Oxygen Not Included's core types (KMonoBehaviour, events, tags, hashes, strings,
// prefab ids, selection, utilities); not the game. Plain bodies for what the mod runs through.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum Action { Escape, NumActions }

public interface ISim200ms { void Sim200ms(float dt); }
public interface ISim1000ms { void Sim1000ms(float dt); }
public interface ISim4000ms { void Sim4000ms(float dt); }
public interface IRenderEveryTick { void RenderEveryTick(float dt); }

public class EventSystem
{
    public class IntraObjectHandler<T>
    {
        public System.Action<T, object> handler;
        public IntraObjectHandler(System.Action<T, object> handler) { this.handler = handler; }
    }
}

public class KMonoBehaviour : MonoBehaviour
{
    public static bool isLoadingScene;
    bool prefabInitDone, spawned;

    protected virtual void OnPrefabInit() { }
    protected virtual void OnSpawn() { }
    protected virtual void OnCleanUp() { }

    internal void RunPrefabInit()
    {
        if (prefabInitDone) return;
        prefabInitDone = true;
        OnPrefabInit();
    }

    internal void RunSpawn()
    {
        if (spawned) return;
        spawned = true;
        GameHost.live.Add(this);
        OnSpawn();
    }

    internal void RunCleanUp()
    {
        if (!spawned) return;
        spawned = false;
        GameHost.live.Remove(this);
        OnCleanUp();
    }

    public void Subscribe<T>(int hash, EventSystem.IntraObjectHandler<T> handler)
    {
        AddHandler(hash, new KeyValuePair<object, System.Action<object>>(
            Tuple.Create<object, object>(this, handler), data => handler.handler((T)(object)this, data)));
    }

    public void Subscribe(int hash, System.Action<object> handler)
    {
        AddHandler(hash, new KeyValuePair<object, System.Action<object>>(handler, handler));
    }

    public void Unsubscribe<T>(int hash, EventSystem.IntraObjectHandler<T> handler, bool suppressWarnings = false)
    {
        RemoveHandler(hash, Tuple.Create<object, object>(this, handler));
    }

    public void Unsubscribe(int hash, System.Action<object> handler) { RemoveHandler(hash, handler); }

    public void Trigger(int hash, object data = null) { gameObject.Trigger(hash, data); }

    void AddHandler(int hash, KeyValuePair<object, System.Action<object>> entry)
    {
        if (!gameObject.handlers.TryGetValue(hash, out var list))
            gameObject.handlers[hash] = list = new List<KeyValuePair<object, System.Action<object>>>();
        list.Add(entry);
    }

    void RemoveHandler(int hash, object key)
    {
        if (gameObject.handlers.TryGetValue(hash, out var list))
            list.RemoveAll(e => Equals(e.Key, key));
    }
}

public static class GameObjectExtensions
{
    public static T AddOrGet<T>(this GameObject go) where T : Component, new()
    {
        T c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }

    public static void Trigger(this GameObject go, int hash, object data = null)
    {
        if (go == null || !go.handlers.TryGetValue(hash, out var list)) return;
        foreach (var entry in list.ToArray()) entry.Value(data);
    }

    public static Klei.AI.Amounts GetAmounts(this GameObject go)
    {
        Modifiers m = go.GetComponent<Modifiers>();
        return m != null ? m.amounts : null;
    }

    public static Klei.AI.Attributes GetAttributes(this GameObject go)
    {
        Modifiers m = go.GetComponent<Modifiers>();
        return m != null ? m.attributes : null;
    }

    public static Vector3 GetPosition(this Transform t) { return t.position; }
}

public static class Hash
{
    /// <summary>The game's lower-case SDBM string hash.</summary>
    public static int SDBMLower(string s)
    {
        if (s == null) return 0;
        uint h = 0;
        foreach (char c in s.ToLowerInvariant()) h = c + (h << 6) + (h << 16) - h;
        return (int)h;
    }
}

public struct Tag : IEquatable<Tag>
{
    readonly string name;
    readonly int hash;
    public static readonly Tag Invalid = default(Tag);

    public Tag(string name) { this.name = name; hash = Hash.SDBMLower(name); }
    public string Name { get { return name; } }
    public bool IsValid { get { return hash != 0; } }
    public static Tag Get(string name) { return new Tag(name); }
    public static implicit operator Tag(string name) { return new Tag(name); }
    public static bool operator ==(Tag a, Tag b) { return a.hash == b.hash; }
    public static bool operator !=(Tag a, Tag b) { return a.hash != b.hash; }
    public bool Equals(Tag other) { return hash == other.hash; }
    public override bool Equals(object obj) { return obj is Tag t && Equals(t); }
    public override int GetHashCode() { return hash; }
    public override string ToString() { return name; }
}

public struct HashedString
{
    public int HashValue;
    public string Name;
    public static readonly HashedString Invalid = default(HashedString);

    public HashedString(string name) { Name = name; HashValue = Hash.SDBMLower(name); }
    public static implicit operator HashedString(string name) { return new HashedString(name); }
    public static bool operator ==(HashedString a, HashedString b) { return a.HashValue == b.HashValue; }
    public static bool operator !=(HashedString a, HashedString b) { return a.HashValue != b.HashValue; }
    public override bool Equals(object obj) { return obj is HashedString h && h.HashValue == HashValue; }
    public override int GetHashCode() { return HashValue; }
    public override string ToString() { return Name; }
}

public class LocString
{
    public string text;
    public LocString(string text) { this.text = text; }
    public static implicit operator string(LocString s) { return s != null ? s.text : null; }
    public override string ToString() { return text; }
}

public static class Strings
{
    public static readonly Dictionary<string, string> entries = new Dictionary<string, string>();
    public static void Add(string key, string value) { entries[key] = value; }
    /// <summary>
    /// In this stub, Strings.Get returns a plain string and gives null for an unknown key. The
    /// game's Strings.Get returns a string entry, and for a key it does not have, that entry's text
    /// marks the key as missing.
    /// </summary>
    public static string Get(string key) { return entries.TryGetValue(key, out string v) ? v : null; }
}

public enum SimHashes
{
    Vacuum = 758759285,
    Creature = -1154174282,
    Unobtanium = 976099455,
    Iron = -1705580009,
    Copper = -899515856,
    Gold = -1209389826,
    Lead = -1627183563,
    Aluminum = -103169063,
    Cobalt = -1256093914,
    Steel = -899253461,
    Tungsten = -842432928,
    Niobium = -1082934017,
    TempConductorSolid = -1389946024,
    Nickel = -486269331,
    MoltenGold = -1175926520,
    SolidMercury = -1391215213,
    DepletedUranium = -1163926599,
    SandStone = -1539934380,
}

public static class GameTagExtensions
{
    public static Tag CreateTag(this SimHashes id) { return new Tag(id.ToString()); }
}

public static class GameTags
{
    public static readonly Tag IndustrialProduct = "IndustrialProduct";
    public static readonly Tag RefinedMetal = "RefinedMetal";
    public static readonly Tag Metal = "Metal";
    public static readonly Tag Robot = "Robot";
    public static readonly Tag Dead = "Dead";
    public static readonly Tag BionicMinion = "BionicMinion";
}

public class KPrefabID : KMonoBehaviour
{
    Tag prefabTag;
    public HashSet<Tag> tags = new HashSet<Tag>();

    public Tag PrefabTag
    {
        get { return prefabTag; }
        set { prefabTag = value; tags.Add(value); }
    }

    public Sprite uiSprite;
    public Action<GameObject> prefabSpawnFn;

    public Tag PrefabID() { return PrefabTag; }
    public bool HasTag(Tag tag) { return tags.Contains(tag); }
    public void AddTag(Tag tag, bool serialize = false) { tags.Add(tag); }
}

public static class KPrefabIDExtensions
{
    public static bool HasTag(this Component c, Tag tag) { return c.gameObject.HasTag(tag); }

    public static bool HasTag(this GameObject go, Tag tag)
    {
        KPrefabID id = go.GetComponent<KPrefabID>();
        return id != null && id.HasTag(tag);
    }
}

public class StatusItemCategory
{
    public string Id;
    public StatusItemCategory(string id) { Id = id; }
}

public class StatusItem
{
    public string Id;
    public StatusItem(string id) { Id = id; }
}

public class StatusItemGroup : IEnumerable<StatusItemGroup.Entry>
{
    public struct Entry
    {
        public StatusItem item;
        public StatusItemCategory category;
    }

    public readonly List<Entry> items = new List<Entry>();
    public IEnumerator<Entry> GetEnumerator() { return items.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
}

public class KSelectable : KMonoBehaviour
{
    StatusItemGroup statusItemGroup = new StatusItemGroup();

    public StatusItemGroup.Entry GetStatusItem(StatusItemCategory category)
    {
        foreach (StatusItemGroup.Entry e in statusItemGroup)
            if (e.category == category) return e;
        return default(StatusItemGroup.Entry);
    }

    public StatusItemGroup GetStatusItemGroup() { return statusItemGroup; }
}

public static class KSelectableExtensions
{
    public static string GetProperName(this GameObject go)
    {
        UserNameable un = go.GetComponent<UserNameable>();
        if (un != null && !string.IsNullOrEmpty(un.savedName)) return un.savedName;
        return go.name;
    }
}

public class UserNameable : KMonoBehaviour
{
    public string savedName = "";

    public void SetName(string name)
    {
        savedName = name;
        gameObject.name = name;
    }
}

public static class Util
{
    /// <summary>
    /// In this stub, each KMonoBehaviour's cleanup runs at once, and the object and its components
    /// are flagged destroyed within this call. In the game, this goes through Unity's Destroy,
    /// which only takes effect after the current frame's update.
    /// </summary>
    public static void KDestroyGameObject(GameObject go)
    {
        if (go == null) return;
        foreach (Component c in new List<Component>(go.components))
            if (c is KMonoBehaviour k) k.RunCleanUp();
        foreach (Component c in go.components) c.destroyed = true;
        go.destroyed = true;
    }
}

public static class GameUtil
{
    static readonly Type[] Collections = { typeof(List<>), typeof(HashSet<>), typeof(Dictionary<,>) };

    public static GameObject KInstantiate(GameObject original, Vector3 position, Grid.SceneLayer sceneLayer, string name = null, int gameLayer = 0)
    {
        GameObject go = KInstantiate(original, sceneLayer, name, gameLayer);
        if (go != null) go.transform.position = position;
        return go;
    }

    /// <summary>Clones a prefab's components (collections copied, references among them remapped); inactive.</summary>
    public static GameObject KInstantiate(GameObject original, Grid.SceneLayer sceneLayer, string name = null, int gameLayer = 0)
    {
        if (original == null) return null;
        GameObject go = new GameObject(name ?? original.name);
        go.components.Clear();
        Dictionary<object, object> map = new Dictionary<object, object> { { original, go } };
        foreach (Component c in original.components) map[c] = c.CloneShallow();
        foreach (Component c in original.components)
        {
            Component clone = (Component)map[c];
            object fresh = Activator.CreateInstance(clone.GetType(), true); // as Unity does, each clone makes its own per-object state
            go.AttachComponent(clone);
            for (Type t = clone.GetType(); t != typeof(UnityEngine.Object); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(clone);
                    if (v == null || v is string || f.FieldType.IsPrimitive || f.FieldType.IsEnum) continue;
                    if (map.TryGetValue(v, out object mapped)) f.SetValue(clone, mapped);
                    else if (v is Array a) f.SetValue(clone, a.Clone());
                    else if (v.GetType().IsGenericType && Array.IndexOf(Collections, v.GetType().GetGenericTypeDefinition()) >= 0)
                        f.SetValue(clone, Activator.CreateInstance(v.GetType(), v));
                    else if (!f.FieldType.IsValueType && f.GetValue(fresh) is object own && !(own is UnityEngine.Object)) f.SetValue(clone, own);
                }
        }
        return go;
    }

    public static string ColourizeString(Color colour, string str)
    {
        return "<color=#" + ((int)(colour.r * 255)).ToString("X2") + ((int)(colour.g * 255)).ToString("X2")
            + ((int)(colour.b * 255)).ToString("X2") + ">" + str + "</color>";
    }
}

public static class App
{
    public static bool IsExiting;
}

public class KIconButtonMenu
{
    public class ButtonInfo
    {
        public string iconName, text, tooltipText;
        public System.Action onClick;
        public global::Action shortcutKey;
        public bool isInteractable;

        /// <summary>
        /// This stub drops on_refresh, on_create and texture, so no refresh or create callback ever
        /// runs. The game's ButtonInfo keeps them for the menu to call.
        /// </summary>
        public ButtonInfo(string iconName = "", string text = "", System.Action on_click = null, global::Action shortcutKey = global::Action.NumActions,
            Action<GameObject> on_refresh = null, Action<ButtonInfo> on_create = null, Texture texture = null, string tooltipText = "", bool is_interactable = true)
        {
            this.iconName = iconName;
            this.text = text;
            onClick = on_click;
            this.shortcutKey = shortcutKey;
            this.tooltipText = tooltipText;
            isInteractable = is_interactable;
        }
    }
}

public class UserMenu
{
    /// <summary>Buttons of the last refresh, per object.</summary>
    public readonly Dictionary<GameObject, List<KIconButtonMenu.ButtonInfo>> buttons =
        new Dictionary<GameObject, List<KIconButtonMenu.ButtonInfo>>();

    /// <summary>
    /// This stub ignores sort_order and lists buttons in the order they were added. The game's user
    /// menu orders buttons by this value.
    /// </summary>
    public void AddButton(GameObject go, KIconButtonMenu.ButtonInfo button, float sort_order = 1f)
    {
        if (!buttons.TryGetValue(go, out var list)) buttons[go] = list = new List<KIconButtonMenu.ButtonInfo>();
        list.Add(button);
    }

    public void Refresh(GameObject go)
    {
        buttons.Remove(go);
        go.Trigger(493375141);
    }
}

public class Game : KMonoBehaviour
{
    public static Game Instance;
    public UserMenu userMenu;

    /// <summary>
    /// In this stub, IsQuitting always returns false. The game's version reports whether the game
    /// is shutting down.
    /// </summary>
    public static bool IsQuitting() { return false; }

    protected override void OnPrefabInit()
    {
        Instance = this;
        userMenu = new UserMenu();
    }
}
