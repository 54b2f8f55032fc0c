namespace SuperRover
{
    using Klei.AI;
    using UnityEngine;

    // Keeps the Rover's internal battery pinned at max so it never needs to recharge.
    // Toggled via Config.InfiniteBattery; when disabled this is a no-op and the
    // normal battery behaviour applies.
    public class InfiniteBatteryComponent : KMonoBehaviour, ISim200ms
    {
        public void Sim200ms(float dt)
        {
            // Checked every tick, so toggling the setting takes effect without removing the
            // component.
            if (!Config.Cached.InfiniteBattery)
                return;

            Amounts amounts = gameObject.GetAmounts();
            if (amounts == null)
                return;

            AmountInstance inst = amounts.Get(Db.Get().Amounts.InternalChemicalBattery);
            // Fall back to a lookup by string id when the database lookup finds nothing.
            if (inst == null)
                inst = amounts.Get("InternalChemicalBattery");
            if (inst != null)
                inst.value = inst.GetMax();
        }
    }
}
