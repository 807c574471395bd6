using UnityEngine;

/// <summary>
/// A character of the ruins window and the animation that shows it.
/// </summary>
[System.Serializable]
public class MobSettings
{
	public EntityData Mob;
	public Animation Animation;
}
