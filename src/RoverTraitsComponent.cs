/*
 * On spawn, adds flat +100 modifiers to the object's Art and SpaceNavigation attributes. Each is
 * added only when the attribute collection, the Db attribute set and that attribute all exist.
 */
using Klei.AI;
using UnityEngine;
namespace SuperRover{
    public class RoverTraitsComponent : KMonoBehaviour
{
	protected override void OnSpawn()
	{
		base.OnSpawn();
		Attributes attributes = gameObject.GetAttributes();
		if (attributes != null && Db.Get() != null && Db.Get().Attributes != null)
		{
			if (Db.Get().Attributes.Art != null)
			{
				attributes.Add(new AttributeModifier(Db.Get().Attributes.Art.Id, 100f, "Machine Precision", false, false, true));
			}
			if (Db.Get().Attributes.SpaceNavigation != null)
			{
				attributes.Add(new AttributeModifier(Db.Get().Attributes.SpaceNavigation.Id, 100f, "Autopilot Routine", false, false, true));
			}
		}
	}
}
}
