/*
 * Static map entity whose map object, when present, is marked NormalWithSafety.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class EntityStaticWithSafety : EntityStatic
{
	protected override void Init ()
	{
		base.Init ();

		if (Map != null) {
			Map.ObjectType = MapObject.Type.NormalWithSafety;
		}
	}
}
