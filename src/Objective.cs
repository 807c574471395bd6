/*
 * Holds the player level from which an objective is issued and saves it to JSON under key "l",
 * reading 0 when the key is missing; OnGenerate is an empty hook for subclasses.
 */
using System;
using Prime31;
using UnityEngine;

[Serializable]
public abstract class Objective : Mimenia.SDK.ISerializable<JsonObject>
{
	[Tooltip("Уровень  игрока, начиная с которого ему начнет выдаваться данная цель вместо более низкоуровневой.")]
	public int Level = 1;

	public virtual void OnGenerate()
	{
	}

	public virtual JsonObject Serialize()
	{
		var data = new JsonObject();
		data["l"] = Level;
		return data;
	}

	public virtual void Deserialize(JsonObject _data)
	{
		Level = _data.Get("l", 0);
	}
}
