// Stand-in for Oxygen Not Included's UI: the Jobs screen (table screen, rows, columns, tooltips,
// portraits), selection, the details screen tabs, the errands side screen and the STRINGS; not the game.
// No drawing: widgets are objects a caller can read.
using System;
using System.Collections.Generic;
using System.Linq;
using Klei.AI;
using UnityEngine;

public class TextStyleSetting
{
    public Color textColor = new Color(0.5f, 0.8f, 1f, 1f);
}

/// <summary>
/// The style argument is ignored and only the text is kept, unlike the game's ToolTip, which stores
/// a style for each line.
/// </summary>
public class ToolTip : KMonoBehaviour
{
    public List<string> lines = new List<string>();
    public void ClearMultiStringTooltip() { lines.Clear(); }
    public void AddMultiStringTooltip(string newString, TextStyleSetting style) { lines.Add(newString); }
}

public class TableColumn
{
    public object userData;
}

public class PrioritizationGroupTableColumn : TableColumn
{
    public PrioritizationGroupTableColumn(ChoreGroup group) { userData = group; }
}

public class TableRow : KMonoBehaviour
{
    public enum RowType { Header, Default, Minion, StoredMinion, WorldDivider }

    public RowType rowType;
    IAssignableIdentity minion;
    public KBatchedAnimController portrait;
    public Dictionary<TableColumn, GameObject> widgets = new Dictionary<TableColumn, GameObject>();

    public IAssignableIdentity GetIdentity() { return minion; }

    /// <summary>A duplicant row gets a portrait and one widget with a tooltip per column.</summary>
    public void ConfigureContent(IAssignableIdentity minion, Dictionary<string, TableColumn> columns, TableScreen screen)
    {
        this.minion = minion;
        if (rowType != RowType.Minion) return;
        portrait = new GameObject("Portrait").AddComponent<KBatchedAnimController>();
        CrewPortrait.SetPortraitData(minion, portrait);
        foreach (TableColumn column in columns.Values)
        {
            GameObject widget = new GameObject("Widget");
            widget.AddComponent<ToolTip>();
            widgets[column] = widget;
        }
    }

    GameObject Target() { return (minion as MinionAssignablesProxy).GetTargetGameObject(); }

    public void SelectMinion() { SelectTool.Instance.Select(Target().GetComponent<KSelectable>(), false); }

    public void SelectAndFocusMinion()
    {
        SelectTool.Instance.SelectAndFocus(Target().transform.GetPosition(), Target().GetComponent<KSelectable>(), new Vector3(8f, 0f, 0f));
    }
}

public class TableScreen : KMonoBehaviour
{
    public List<TableRow> rows = new List<TableRow>();
    public Dictionary<string, TableColumn> columns = new Dictionary<string, TableColumn>();

    /// <summary>Rebuilds one row per duplicant and robot identity, then sorts them by world.</summary>
    public void RefreshRows()
    {
        foreach (TableRow row in rows) Util.KDestroyGameObject(row.gameObject);
        rows.Clear();
        foreach (MinionAssignablesProxy proxy in Components.MinionAssignablesProxy.Items.ToArray()) AddRow(proxy);
        if (ClusterManager.Instance != null) SortRows();
    }

    void AddRow(IAssignableIdentity minion)
    {
        TableRow row = new GameObject("TableRow").AddComponent<TableRow>();
        GameObject target = (minion as MinionAssignablesProxy).GetTargetGameObject();
        row.rowType = target != null && target.GetComponent<MinionIdentity>() != null ? TableRow.RowType.Minion : TableRow.RowType.Default;
        row.ConfigureContent(minion, columns, this);
        rows.Add(row);
    }

    protected void SortRows()
    {
        List<KeyValuePair<int, TableRow>> keyed = new List<KeyValuePair<int, TableRow>>();
        for (int i = 0; i < rows.Count; i++)
        {
            GameObject target = rows[i].GetIdentity().GetSoleOwner().GetComponent<MinionAssignablesProxy>().GetTargetGameObject();
            keyed.Add(new KeyValuePair<int, TableRow>(ClusterUtil.GetMyWorldId(target), rows[i]));
        }
        rows = keyed.OrderBy(k => k.Key).Select(k => k.Value).ToList();
    }

    protected TableRow GetWidgetRow(GameObject widget_go)
    {
        return rows.Find(r => r.widgets.ContainsValue(widget_go));
    }

    protected TableColumn GetWidgetColumn(GameObject widget_go)
    {
        TableRow row = GetWidgetRow(widget_go);
        return row != null ? row.widgets.First(w => w.Value == widget_go).Key : null;
    }
}

public class JobsTableScreen : TableScreen
{
    public TextStyleSetting TooltipTextStyle_Ability = new TextStyleSetting();

    protected override void OnPrefabInit()
    {
        foreach (ChoreGroup group in Db.Get().ChoreGroups.resources) columns[group.Id] = new PrioritizationGroupTableColumn(group);
    }

    IPersonalPriorityManager GetPriorityManager(TableRow row)
    {
        GameObject target = (row.GetIdentity() as MinionAssignablesProxy).GetTargetGameObject();
        return target != null && target.GetComponent<MinionIdentity>() != null ? target.GetComponent<ChoreConsumer>() : null;
    }

    /// <summary>Clicking a priority widget raises (or lowers) the row's priority for the column's group, 0 to 5.</summary>
    public void ChangePersonalPriority(object widget_go_obj, int delta)
    {
        GameObject widget = (GameObject)widget_go_obj;
        ChoreGroup group = (ChoreGroup)GetWidgetColumn(widget).userData;
        IPersonalPriorityManager manager = GetPriorityManager(GetWidgetRow(widget));
        manager.SetPersonalPriority(group, Math.Max(0, Math.Min(5, manager.GetPersonalPriority(group) + delta)));
    }

    /// <summary>Fills the widget's tooltip for a duplicant row.</summary>
    void HoverPersonalPriority(object widget_go_obj)
    {
        GameObject widget = widget_go_obj as GameObject;
        if (widget == null) return;
        ChoreGroup group = GetWidgetColumn(widget).userData as ChoreGroup;
        GameObject target = (GetWidgetRow(widget).GetIdentity() as MinionAssignablesProxy).GetTargetGameObject();
        MinionIdentity identity = target != null ? target.GetComponent<MinionIdentity>() : null;
        if (identity == null) return;
        ToolTip tooltip = widget.GetComponentInChildren<ToolTip>();
        ChoreConsumer consumer = identity.GetComponent<ChoreConsumer>();
        int priority = consumer.GetPersonalPriority(group);
        tooltip.ClearMultiStringTooltip();
        tooltip.AddMultiStringTooltip(STRINGS.UI.JOBSSCREEN.ITEM_TOOLTIP.ToString().Replace("{Name}", identity.GetProperName())
            .Replace("{Job}", group.Name).Replace("{Priority}", GetPriorityStr(priority)).Replace("{PriorityValue}", (priority * 10).ToString()), null);
        tooltip.AddMultiStringTooltip(STRINGS.UI.HORIZONTAL_RULE + "\n" + GetUsageString(), null);
    }

    string GetPriorityStr(int priority) { return STRINGS.UI.JOBSSCREEN.PRIORITY[priority]; }

    string GetUsageString() { return STRINGS.UI.JOBSSCREEN.USAGE; }
}

/// <summary>
/// useDefaultExpression is ignored here, unlike the game, which uses it to choose the portrait's
/// expression.
/// </summary>
public static class CrewPortrait
{
    /// <summary>The portrait shows the identity's own anims.</summary>
    public static void SetPortraitData(IAssignableIdentity identityObject, KBatchedAnimController controller, bool useDefaultExpression = true)
    {
        GameObject target = (identityObject as MinionAssignablesProxy).GetTargetGameObject();
        controller.SwapAnims(target.GetComponent<KBatchedAnimController>().AnimFiles);
        controller.Play("ui", KAnim.PlayMode.Loop);
    }
}

public class SelectTool : UnityEngine.Object
{
    public static SelectTool Instance;
    public KSelectable selected;
    public Vector3 focus;

    /// <summary>
    /// skipSound is ignored and nothing plays, unlike the game, where a selection plays a sound
    /// unless it is skipped.
    /// </summary>
    public void Select(KSelectable new_selected, bool skipSound = false) { selected = new_selected; }

    public void SelectAndFocus(Vector3 focus, KSelectable selectable, Vector3 offset)
    {
        this.focus = new Vector3(focus.x + offset.x, focus.y + offset.y, focus.z + offset.z);
        Select(selectable);
    }
}

public class DetailsScreen : KMonoBehaviour
{
    public enum SidescreenTabTypes { SideScreens, Errands, Material }

    public class SidescreenTab
    {
        public SidescreenTabTypes type;
        public Func<GameObject, SidescreenTab, bool> ValidateTargetCallback;
    }

    List<SidescreenTab> tabs = new List<SidescreenTab>();

    protected override void OnPrefabInit() { InitiateSidescreenTabs(); }

    void InitiateSidescreenTabs()
    {
        tabs.Add(new SidescreenTab { type = SidescreenTabTypes.SideScreens, ValidateTargetCallback = (target, tab) => true });
        tabs.Add(new SidescreenTab { type = SidescreenTabTypes.Errands,
            ValidateTargetCallback = (target, tab) => target.GetComponent<MinionIdentity>() != null });
    }

    public SidescreenTab GetTabOfType(SidescreenTabTypes type) { return tabs.Find(t => t.type == type); }
}

public class MinionTodoSideScreen : KMonoBehaviour
{
    public GameObject target;
    public List<string> entries = new List<string>();

    public bool IsValidForTarget(GameObject target) { return target.GetComponent<MinionIdentity>() != null; }

    /// <summary>Lists the target's schedule and the errands of its last chore search.</summary>
    public void PopulateElements(object data = null)
    {
        entries.Clear();
        Schedule schedule = target.GetComponent<Schedulable>().GetSchedule();
        entries.Add(schedule != null ? schedule.name : "-");
        foreach (Chore.Precondition.Context context in target.GetComponent<ChoreConsumer>().GetLastPreconditionSnapshot().succeededContexts)
            entries.Add(context.chore.choreType.Id);
    }
}

namespace STRINGS
{
    public class UI
    {
        public static LocString HORIZONTAL_RULE = new LocString("------------------");

        /// <summary>Strips the game's &lt;link="..."&gt;...&lt;/link&gt; markup.</summary>
        public static string StripLinkFormatting(string text)
        {
            return System.Text.RegularExpressions.Regex.Replace(text ?? "", "<link=\"[^\"]*\">|</link>", "");
        }

        public class JOBSSCREEN
        {
            public static LocString TRAIT_DISABLED = new LocString("{Name} possesses the {Trait} trait and cannot do {Job} errands");
            public static LocString ITEM_TOOLTIP = new LocString("{Name}'s {Job} priority: {Priority} ({PriorityValue})");
            public static LocString MINION_SKILL_TOOLTIP = new LocString("{Name}'s {Attribute} skill: ");
            public static LocString USAGE = new LocString("Left click: raise priority. Right click: lower priority.");
            public static string[] PRIORITY = { "Disabled", "Very Low", "Low", "Standard", "High", "Very High" };
        }
    }

    public class ROBOTS
    {
        public class MODELS
        {
            public class SCOUT
            {
                public static LocString NAME = new LocString("<link=\"SCOUT\">Rover</link>");
            }
        }
    }
}
