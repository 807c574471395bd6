/*
 * Component that also runs in edit mode and holds an entity's filter objects and their GUI labels.
 * ComponentFilterSettings reads its Filters list through a cast of its owner.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Prime31;
using UnityEngine;

[ExecuteInEditMode]
public class ComponentFilter : ComponentBase<ComponentFilterSettings, ComponentFilterData>
{
	public List<FilterBase> Filters = new List<FilterBase>();
	public GUIContent[] FilterNames = new GUIContent[0];
	

	public override string NameShort() { return "FLT"; }
	public override string NameFull() { return "Filter"; }

	private void OnEnable() {
	}
}
