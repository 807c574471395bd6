using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rows of a layout group cloned from Prefab. Rows are reused by switching them on and off, never
/// destroyed; enumerating the pool gives the rows in use (switched on).
/// </summary>
public class GroupLayoutPool : MonoBehaviour, IEnumerable<LayoutElement>
{
	public LayoutElement Prefab;

	private readonly List<LayoutElement> elements = new List<LayoutElement>();
	private bool collected;

	/// <summary>
	/// Rows already under the group are taken into the pool; a template placed among them is
	/// hidden and not used as a row.
	/// </summary>
	private void Collect()
	{
		if (collected)
			return;
		collected = true;
		foreach (Transform child in transform)
		{
			LayoutElement element = child.GetComponent<LayoutElement>();
			if (element == null)
				continue;
			if (element == Prefab)
				child.gameObject.SetActive(false);
			else
				elements.Add(element);
		}
	}

	private void Awake()
	{
		Collect();
	}

	/// <summary>
	/// The row at _index. With _create, missing rows are made (rows before it start hidden) and a
	/// hidden row is taken back into use; without, only a row in use (switched on) is returned, and
	/// null past them. The row is switched on when _activate is set, and its GUIItem, if any, is
	/// given the index.
	/// </summary>
	public LayoutElement getElement(int _index, bool _create = true, bool _activate = true)
	{
		Collect();
		if (_index < 0)
			return null;
		if (!_create)
		{
			if (_index >= elements.Count || !elements[_index].gameObject.activeSelf)
				return null;
		}
		else
		{
			while (elements.Count <= _index)
				elements.Add(MakeElement());
		}

		LayoutElement result = elements[_index];
		if (_activate)
			result.gameObject.SetActive(true);
		GUIItem item = result.GetComponent<GUIItem>();
		if (item != null)
			item.index = _index;
		return result;
	}

	private LayoutElement MakeElement()
	{
		LayoutElement element = Instantiate(Prefab);
		element.transform.SetParent(transform, false);
		element.transform.localScale = Vector3.one;
		element.gameObject.SetActive(false);
		return element;
	}

	/// <summary>
	/// Hides every row.
	/// </summary>
	public void Clear()
	{
		Collect();
		foreach (LayoutElement element in elements)
			element.gameObject.SetActive(false);
	}

	public IEnumerator<LayoutElement> GetEnumerator()
	{
		Collect();
		foreach (LayoutElement element in elements.ToArray())
		{
			if (element != null && element.gameObject.activeSelf)
				yield return element;
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
