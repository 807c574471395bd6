/*
 * Instant tutorial stage that spawns an item object at the configured position.
 */
using UnityEngine;
using Mimenia.SDK.Resource;
using Mimenia.SDK.Items;
using Mimenia.SDK.Animations;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialActionSpawnItem : TutorialAction
{

    public const string	Name = "Misc/SpawnItem";
    public Item Item;
	[VectorPositioner]
	public Vector3 Position;

	#region Tutorial action

	protected override string Autoname()
    {
        // Appends item name and count, e.g. 5 of an item named wood gives the base name followed
        // by " wood x 5"; with no item or data only the base name remains.
        return base.Autoname() + (Item != null && Item.Data != null ? " " + Item.Data.name + " x " + Item.Count : string.Empty);
    }

    protected override void Begin()
    {
	    ItemObject.Create(Item, Position);
        Complete();
    }
	
    #endregion
}
