using System;
using System.Collections;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// A place a tourist can claim: it hands out a request and is walked to.
/// </summary>
public interface ITouristTarget
{
	event Action OnTaskChanged;
	QuestInfo GetTask();
	bool CanGetTask();
	IEnumerator TaskComplete(EntityTourist _target);
	Vector3 GetTargetPosition();
	Vector3 GetTargetNearPosition();
}
