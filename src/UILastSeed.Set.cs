using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

/// <summary>
/// The half of UILastSeed that fills the window: the seeds that would be used up, and what OK and
/// cancel do.
/// </summary>
public partial class UILastSeed
{
	/// <summary>
	/// Opens the window listing the last seeds; OK closes it and runs ok, cancel closes it (OnShow)
	/// and runs no. Either may be null.
	/// </summary>
	void Set(Action ok, Action no, List<Item> last)
	{
		Open();
		if (!IsOpened)
			return;

		items.Clear();
		for (int i = 0; i < last.Count; i++)
			(items.getElement(i) as ItemPrefab).Init(last[i].id, last[i].Count.ToString());

		okButton.onClick.AddListener(() =>
		{
			// A second tap while the window closes does not sell again.
			if (!IsOpened)
				return;
			Close();
			if (ok != null)
				ok();
		});
		noButton.onClick.AddListener(() =>
		{
			if (no != null)
				no();
		});

		// The keeper's idle animation changes every few seconds while the window is shown.
		StopAllCoroutines();
		StartCoroutine(UpdateAnimation());
	}
}
