/*
 * Declares an entity component named LBN or Level Bonus, with its matching data class; neither one
 * adds any behavior of its own.
 */
using UnityEngine;
using Mimenia.SDK.Entities;

[ExecuteInEditMode]
public class ComponentLevelBonus : ComponentBase<ComponentLevelBonusSettings, ComponentLevelBonusData>
{
	public override string NameShort()
	{
		return "LBN";
	}

	public override string NameFull()
	{
		return "Level Bonus";
	}

	void OnEnable()
	{
	}
}

public class ComponentLevelBonusData : ComponentDataBase<ComponentLevelBonus, ComponentLevelBonusSettings>
{
	
}
