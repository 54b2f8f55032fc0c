/*
 * Logs per-rover state every four seconds, but only when a flag file sits in the mod folder. The
 * file is checked once and the answer is cached in a static shared by all instances. Each tick
 * builds one line from the chore driver, the status items and the consumer's last precondition
 * snapshot, with failed errands tallied by the id of the precondition that stopped them. A second
 * pass over that snapshot re-tests CanMoveTo failures against Duplicants on the rover's world.
 * Only the rover whose component has the lowest instance id also logs the first Duplicant's state.
 * Any exception ends the tick with a single log line.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SuperRover
{
    // Runtime diagnostics: if srdebug.flag exists in the mod folder, logs each rover's
    // current chore, status items and last chore-precondition failures every 4s (tag: [SuperRover][diag]).
    // Off by default; also logs a reachability summary and, for the first rover, one Duplicant's chore state.
    public class RoverDiagnostics : KMonoBehaviour, ISim4000ms
    {
        /// <summary>
        /// diagState holds three values: -1 means not yet checked, 1 means the flag was found, and
        /// 0 means it is missing or the lookup threw. The file is probed only on the first read, so
        /// adding or removing the flag later changes nothing while the static lives.
        /// </summary>
        public static bool Enabled {
            get {
                if (diagState < 0) {
                    try { diagState = File.Exists(Path.Combine(AssetLoader.GetModPath(), "srdebug.flag")) ? 1 : 0; }
                    catch (System.Exception) { diagState = 0; }
                }
                return diagState == 1;
            }
        }

        /// <summary>
        /// Scans every Brain and keeps the smallest instance id of an attached RoverDiagnostics
        /// component. This is the component's id, not the game object's, matching the
        /// this.GetInstanceID() it is compared with. For example, ids -120 and -84 give -120. With
        /// no such component the result is int.MaxValue.
        /// </summary>
        private static int FirstRoverId()
        {
            int best = int.MaxValue;
            foreach (Brain b in Components.Brains.Items) {
                if (b == null) continue;
                RoverDiagnostics rd = b.GetComponent<RoverDiagnostics>();
                if (rd != null && rd.GetInstanceID() < best) best = rd.GetInstanceID();
            }
            return best;
        }

        private static int diagState = -1;

        public void Sim4000ms(float dt)
        {
            if (!Enabled) return;
            try {
                ChoreDriver cd = GetComponent<ChoreDriver>();
                Chore chore = cd != null ? cd.GetCurrentChore() : null;
                // The chore is shown as its type id and runtime class name joined by a slash. It
                // is "-" with no chore, and "?" stands in for a missing type.
                string choreDesc = chore == null ? "-" : (chore.choreType != null ? chore.choreType.Id : "?") + "/" + chore.GetType().Name;
                KSelectable sel = GetComponent<KSelectable>();
                string main = "-";
                StringBuilder items = new StringBuilder();
                if (sel != null) {
                    var mainE = sel.GetStatusItem(Db.Get().StatusItemCategories.Main);
                    // The returned entry may carry no item, so "-" remains when the main category
                    // is empty.
                    if (mainE.item != null) main = mainE.item.Id;
                    StatusItemGroup grp = sel.GetStatusItemGroup();
                    if (grp != null)
                        foreach (var e in grp)
                            if (e.item != null)
                                items.Append(e.item.Id).Append(e.category != null ? "@" + e.category.Id : "").Append(' ');
                }
                ChoreConsumer consumer = GetComponent<ChoreConsumer>();
                int ok = 0, fail = 0;
                var failedBy = new Dictionary<string, int>();
                if (consumer != null) {
                    var snap = consumer.GetLastPreconditionSnapshot();
                    if (snap != null) {
                        ok = snap.succeededContexts.Count;
                        fail = snap.failedContexts.Count;
                        foreach (var c in snap.failedContexts) {
                            string id = "?";
                            try {
                                var pl = c.chore != null ? c.chore.GetPreconditions() : null;
                                // failedPreconditionId indexes the chore's own precondition list.
                                // An out-of-range id, a missing chore or a throwing lookup all
                                // fall into the "?" bucket.
                                if (pl != null && c.failedPreconditionId >= 0 && c.failedPreconditionId < pl.Count)
                                    id = pl[c.failedPreconditionId].condition.id;
                            } catch (Exception) { }
                            // TryGetValue leaves v at 0 for a new key, so this either starts or
                            // increments a count. For example, three CanMoveTo failures and one
                            // IsPermitted failure print as CanMoveTo=3 IsPermitted=1.
                            int v; failedBy.TryGetValue(id, out v); failedBy[id] = v + 1;
                        }
                    }
                }
                StringBuilder fb = new StringBuilder();
                foreach (var kv in failedBy) fb.Append(kv.Key).Append('=').Append(kv.Value).Append(' ');
                string precond = " errands ok/failed=" + ok + "/" + fail + " failedBy=" + fb.ToString().Trim();
	                Navigator nav = GetComponent<Navigator>();
	                int cell = Grid.PosToCell(gameObject);
	                int cx, cy; Grid.CellToXY(cell, out cx, out cy);
	                // Reports the navigator's current nav type and the id of its nav grid. It
	                // shows "?" without a grid and "-" without a navigator.
	                string navInfo = nav != null ? nav.CurrentNavType + " grid=" + (nav.NavGrid != null ? nav.NavGrid.id : "?") : "-";
	                Debug.Log("[SuperRover][diag] " + KSelectableExtensions.GetProperName(gameObject) + " #" + gameObject.GetInstanceID()
	                          + " at " + cx + "," + cy + " world=" + ClusterUtil.GetMyWorldId(gameObject) + " nav=" + navInfo
	                          + " chore=" + choreDesc + " main=" + main
	                          + " items=" + items.ToString().Trim() + precond);
	                // Live reachability: of the targets this rover's CanMoveTo precondition fails on,
	                // how many can a Duplicant on the same world reach?
	                int dw = ClusterUtil.GetMyWorldId(gameObject);
	                // The reachability pass needs at least one live Duplicant to compare against.
	                // Otherwise it is skipped entirely.
	                if (consumer != null && Components.LiveMinionIdentities.Count > 0) {
	                    int unreachable = 0, dupReach = 0;
	                    var types = new Dictionary<string,int>();
	                    var snap2 = consumer.GetLastPreconditionSnapshot();
	                    if (snap2 != null)
	                        foreach (var c in snap2.failedContexts) {
	                            try {
	                                var pl = c.chore != null ? c.chore.GetPreconditions() : null;
	                                // Only failures whose failing precondition is CanMoveTo are
	                                // kept. Its data must also be an IApproachable, or the entry
	                                // is skipped and not counted as unreachable.
	                                if (pl == null || c.failedPreconditionId < 0 || c.failedPreconditionId >= pl.Count) continue;
	                                if (pl[c.failedPreconditionId].condition.id != "CanMoveTo") continue;
	                                var appr = pl[c.failedPreconditionId].data as IApproachable;
	                                if (appr == null) continue;
	                                unreachable++;
		                                // Each unreachable target counts at most once toward
		                                // dupReach. The loop stops at the first same-world
		                                // Duplicant whose navigator can reach it, and only those
		                                // targets add their chore type to types. For example, 5
		                                // CanMoveTo failures with 2 reachable by some Duplicant
		                                // log rover-unreachable=5, of which a Duplicant can
		                                // reach=2.
		                                foreach (var md in Components.LiveMinionIdentities.Items) {
		                                    if (md == null || ClusterUtil.GetMyWorldId(md) != dw) continue;
		                                    var nn = md.GetComponent<Navigator>();
		                                    if (nn != null && nn.CanReach(appr)) {
		                                        dupReach++;
                                        string ct = c.chore.choreType != null ? c.chore.choreType.Id : "?";
                                        int v; types.TryGetValue(ct, out v); types[ct] = v + 1;
                                        break;
                                    }
                                }
                            } catch (Exception) { }
                        }
                    StringBuilder tb = new StringBuilder();
                    foreach (var kv in types) tb.Append(kv.Key).Append('=').Append(kv.Value).Append(' ');
                    // Nothing is logged when no CanMoveTo failure was found.
                    if (unreachable > 0)
                        Debug.Log("[SuperRover][diag] REACH " + gameObject.GetInstanceID() + " world=" + dw
                                  + " rover-unreachable=" + unreachable + " of which a Duplicant can reach=" + dupReach + " types: " + tb.ToString().Trim());
                }
                // Also dump one Duplicant's chore state (to see what's blocking it),
                // only from the rover with the lowest instance id.
	                if (Components.LiveMinionIdentities.Count > 0 && this.GetInstanceID() == FirstRoverId()) {
	                    // Always reports the first entry of the live Duplicant list, so the same
	                    // Duplicant recurs across ticks as long as the list keeps its order.
	                    MinionIdentity dupe = Components.LiveMinionIdentities.Items[0];
	                    ChoreConsumer dupeConsumer = dupe.GetComponent<ChoreConsumer>();
	                    ChoreDriver dupeDriver = dupe.GetComponent<ChoreDriver>();
	                    Chore dupeChore = dupeDriver != null ? dupeDriver.GetCurrentChore() : null;
	                    int okD = 0, failD = 0;
                    var dupeFailedBy = new Dictionary<string, int>();
                    // Repeats the rover's ok/failed counts and failedBy tally for the Duplicant,
                    // with the same "?" bucket for unresolved precondition ids.
                    if (dupeConsumer != null) { var s2 = dupeConsumer.GetLastPreconditionSnapshot(); if (s2 != null) { okD = s2.succeededContexts.Count; failD = s2.failedContexts.Count;
                        foreach (var c in s2.failedContexts) { string id = "?"; try { var pl = c.chore != null ? c.chore.GetPreconditions() : null; if (pl != null && c.failedPreconditionId >= 0 && c.failedPreconditionId < pl.Count) id = pl[c.failedPreconditionId].condition.id; } catch (Exception) { } int v; dupeFailedBy.TryGetValue(id, out v); dupeFailedBy[id] = v + 1; } } }
	                    StringBuilder fd = new StringBuilder(); foreach (var kv in dupeFailedBy) fd.Append(kv.Key).Append('=').Append(kv.Value).Append(' ');
	                    int dcell = Grid.PosToCell(dupe.gameObject); int dupeX, dupeY; Grid.CellToXY(dcell, out dupeX, out dupeY);
	                    // The trailing dupes value is the number of live Duplicants, which also
	                    // confirms the guard above passed.
	                    Debug.Log("[SuperRover][diag] DUPE " + dupe.GetProperName() + " at " + dupeX + "," + dupeY + " world=" + ClusterUtil.GetMyWorldId(dupe) + " chore=" + (dupeChore != null && dupeChore.choreType != null ? dupeChore.choreType.Id : "-") + " errands ok/failed=" + okD + "/" + failD + " failedBy=" + fd.ToString().Trim() + " dupes=" + Components.LiveMinionIdentities.Count);
	                }
            } catch (Exception ex) { Debug.Log("[SuperRover][diag] failed: " + ex.Message); }
        }
    }
}
