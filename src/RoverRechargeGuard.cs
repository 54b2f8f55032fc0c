using System;
using Klei.AI;
using UnityEngine;

namespace SuperRover
{
    // Every ~1s, if this Rover's battery is below 20% and it is working on something other
    // than Recharge (below personal-needs priority), while its last precondition snapshot
    // shows a Recharge chore it could take, stop the current chore so the driver re-plans.
    // Inert while Config.InfiniteBattery is true.
    public class RoverRechargeGuard : KMonoBehaviour, ISim1000ms
    {
        public void Sim1000ms(float dt)
        {
            // Any exception is swallowed, so a failure only skips this check. The next Sim1000ms
            // call tries again from the start.
            try {
                if (Config.Cached.InfiniteBattery)
                    return;

                ChoreDriver driver = GetComponent<ChoreDriver>();
                ChoreConsumer consumer = GetComponent<ChoreConsumer>();
                if (driver == null || consumer == null)
                    return;

                Chore cur = driver.GetCurrentChore();
                ChoreType rechargeType = Db.Get().ChoreTypes.Recharge;
                // Only intervene for a low Rover that is not already recharging or busy
                // with a personal-needs or higher priority chore.
                if (cur == null || cur.choreType == rechargeType || cur.masterPriority.priority_class >= PriorityScreen.PriorityClass.personalNeeds)
                    return;

                AmountInstance charge = Db.Get().Amounts.InternalChemicalBattery.Lookup(gameObject);
                // With a max of 100, only values below 20 go on. A Rover with no battery amount is
                // never interrupted.
                if (charge == null || charge.value >= charge.GetMax() * 0.20f)
                    return;

                ChoreConsumer.PreconditionSnapshot snap = consumer.GetLastPreconditionSnapshot();
                // The snapshot is from the consumer's last chore evaluation. Null means there is
                // nothing to compare against yet.
                if (snap == null)
                    return;
                foreach (var ctx in snap.succeededContexts) {
                    if (ctx.chore != null && ctx.chore.choreType == rechargeType) {
                        // A Recharge chore is available to this Rover — abandon the current
                        // chore so the driver re-plans.
                        driver.StopChore();
                        // The first matching Recharge context is enough. One StopChore per tick,
                        // then stop scanning.
                        return;
                    }
                }
            } catch (System.Exception) { }
        }
    }
}
