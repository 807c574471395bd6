using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Tutorial speech bubble over a speaker on the map, made from UITutorialInterface's bubble prefab.
/// Each owner (a tutorial) has at most one; the next button closes it and runs the owner's
/// callback.
/// </summary>
public class BubbleDialog : MonoBehaviour
{
	[SerializeField]
	private Text text;

	[SerializeField]
	private Button nextButton;

	private static readonly Dictionary<object, BubbleDialog> shown = new Dictionary<object, BubbleDialog>();

	private object owner;
	private Action onNext;
	private bool listensToClicks;

	/// <summary>
	/// Who speaks on the map: with a speaker, the entity of that prefab standing on the map (the
	/// target if it is one); without, the target itself. Null when the speaker has no view.
	/// </summary>
	public static EntityBase GetTarget(EntityBase _target, GameObject _speaker)
	{
		if (_speaker == null)
			return _target != null && _target.ViewObject != null ? _target : null;

		if (_target != null && _target.EntityData.prefab == _speaker && _target.ViewObject != null)
			return _target;
		if (Player.Current == null || Player.Current.Entities == null)
			return null;
		return Player.Current.Entities.GetEntities().Find(e => e != null && e.EntityData.prefab == _speaker && e.ViewObject != null);
	}

	/// <summary>
	/// Shows _text over _target for _owner, replacing the owner's earlier bubble. The next button
	/// shows when _showNext is set; with _closeOnAnyClick any tap closes the bubble as the button
	/// does.
	/// </summary>
	public static BubbleDialog Show(EntityBase _target, object _owner, string _text, bool _closeOnAnyClick = false, bool _showNext = true, Action _onNext = null)
	{
		Hide(_owner);

		BubbleDialog dialog = Instantiate(UITutorialInterface.DialogBubblePrefab);
		Transform node = _target.BubbleNode != null ? _target.BubbleNode : _target.ViewObjectTransform;
		dialog.transform.SetParent(node, false);
		dialog.transform.localPosition = Vector3.zero;
		dialog.gameObject.SetActive(true);

		dialog.owner = _owner;
		dialog.onNext = _onNext;
		dialog.text.text = _text;
		dialog.nextButton.gameObject.SetActive(_showNext);
		dialog.nextButton.onClick.RemoveAllListeners();
		dialog.nextButton.onClick.AddListener(dialog.Next);
		if (_closeOnAnyClick)
		{
			dialog.listensToClicks = true;
			GameCamera.OnClick += dialog.OnClick;
			GameCamera.OnClickUI += dialog.OnClick;
		}

		shown[_owner] = dialog;
		return dialog;
	}

	/// <summary>
	/// Removes the owner's bubble, if it has one; its callback does not run.
	/// </summary>
	public static void Hide(object _owner)
	{
		BubbleDialog dialog;
		if (_owner == null || !shown.TryGetValue(_owner, out dialog))
			return;
		shown.Remove(_owner);
		if (dialog != null)
		{
			dialog.StopListening();
			Destroy(dialog.gameObject);
		}
	}

	private void Next()
	{
		Action next = onNext;
		onNext = null;
		Hide(owner);
		if (next != null)
			next();
	}

	private void OnClick(Transform _transform)
	{
		Next();
	}

	private void OnClick(List<RaycastResult> _raycastResults, PointerEventData _pointerEventData)
	{
		if (_pointerEventData.eligibleForClick)
			Next();
	}

	private void StopListening()
	{
		if (!listensToClicks)
			return;
		listensToClicks = false;
		GameCamera.OnClick -= OnClick;
		GameCamera.OnClickUI -= OnClick;
	}

	private void OnDestroy()
	{
		StopListening();
		BubbleDialog registered;
		if (owner != null && shown.TryGetValue(owner, out registered) && registered == this)
			shown.Remove(owner);
	}
}
