/*
 * Non-clickable entity that finds the area containing its bounds' centre and destroys itself once
 * that area reports being unlocked. Without bounds or an area, it stays.
 */
using Mimenia.SDK.Entities;

[HideEntities]
public class EntityZoneHider : EntityBase
{
	private Area Owner;
	protected override void Init()
	{
		ComponentMapObjectData _mapData = GetData<ComponentMapObjectData>();
		_mapData.IsClickableSet(this, false);

		var _bound = ComponentMapObject.GetBounds(this);
		if (!_bound.HasValue) { return; }

		Owner = AreaManager.FindArea(_bound.Value.center);

		if (Owner != null)
		{
			Owner.OnUnlocked += Suicide;
		}
	}

	private void Suicide(bool _b)
	{
		if (!_b) { return; }
		// The handler is unsubscribed before Destroy, so the area keeps no handler for a destroyed
		// entity.
		Owner.OnUnlocked -= Suicide;
		Destroy();
	}
}
