using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab of a tabbed window: icon, name, a badge counting the new things behind it, and a look for
/// the selected tab. A click reports the tab's index.
/// </summary>
public class TabItem : MonoBehaviour
{
	public Image tabImage;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text newCountText;

	[SerializeField]
	private GameObject selectedState;

	private int index;
	private Action<int> onClick;
	private Button button;

	public void Init(Sprite _icon, string _name, int _newCount, Sprite _background, bool _selected, int _index, Action<int> _onClick)
	{
		if (icon != null)
			icon.sprite = _icon;
		if (nameText != null)
			nameText.text = _name;
		if (tabImage != null)
			tabImage.sprite = _background;
		index = _index;
		onClick = _onClick;
		if (button == null)
		{
			button = GetComponent<Button>();
			if (button != null)
				button.onClick.AddListener(OnTabClick);
		}
		Reset(_selected, _newCount);
	}

	public void Init(Sprite _icon, string _name, Sprite _background, bool _selected, int _index, Action<int> _onClick)
	{
		Init(_icon, _name, 0, _background, _selected, _index, _onClick);
	}

	public void Reset(bool _selected, int _newCount)
	{
		SetActive(_selected);
		if (newCountText != null)
		{
			newCountText.text = _newCount.ToString();
			// The badge sits on the text's parent and shows only when there is something new.
			newCountText.transform.parent.gameObject.SetActive(_newCount > 0);
		}
	}

	/// <summary>
	/// Shows the tab as the selected one or not.
	/// </summary>
	public void SetActive(bool _selected)
	{
		if (selectedState != null)
			selectedState.SetActive(_selected);
	}

	public void OnTabClick()
	{
		if (onClick != null)
			onClick(index);
	}
}
