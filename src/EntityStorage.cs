/*
 * A storage entity that adds nothing to EntityBase.
 */
using Mimenia.SDK.Entities;
using PathfinderNS;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class EntityStorage : EntityBase {

	
	
}
