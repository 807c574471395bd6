/*
 * Confirmation window reached through the static Show, which looks up the shared instance and
 * hands it the ok and no callbacks with an item list. The no button closes the window. On hide,
 * listeners on both buttons are removed, so each showing starts without earlier listeners. A
 * coroutine can cycle random animator states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Expedition;
using Mimenia.SDK.GUI;
using Mimenia.SDK.HelperClasses;
using Mimenia.SDK.Items;
using Mimenia.SDK.Manager;
using Mimenia.SDK.Navigation;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public partial class UILastSeed : WindowBase {

	[SerializeField]
	private Button okButton;

	[SerializeField]
	private Button noButton;

	[SerializeField]
	private GUIList items;

	[SerializeField]
	private Animator _myAnimator;

	public override void OnHide()
	{
        noButton.onClick.RemoveAllListeners();
        okButton.onClick.RemoveAllListeners();
    }

	public override void OnShow()
	{
		// Only the no button is wired here. OnHide strips it again, so repeated showings do not
		// stack Close listeners.
		noButton.onClick.AddListener(Close);
    }

    public static void Show(Action ok, Action no, List<Item> last)
    {
        GUIManager.Instanse.GetWindow<UILastSeed>().Set(ok, no, last);
    }

    void StartRandomAnimation() {
        // Random.Range with ints excludes the upper bound, so the state name is one of "1" to "4".
        var state = UnityEngine.Random.Range(1, 5);
        _myAnimator.CrossFade(state.ToString(), 0.0f);
    }

    /// <summary>
    /// Never ends by itself: it restarts a random state every 8 seconds until the coroutine is
    /// stopped or the object is disabled.
    /// </summary>
    System.Collections.IEnumerator UpdateAnimation() {
        while(true) {
            StartRandomAnimation();
            yield return new WaitForSeconds(8f);
        }
    }
}
