/*
 * Computes Animator parameter hashes once, when the class loads, so animator calls can pass ints
 * instead of strings. It also holds fixed names for a particle pool and two audio categories.
 */
using UnityEngine;

public static class Hash
{
	public static readonly int idMove = Animator.StringToHash("Move");
	public static readonly int idDead = Animator.StringToHash("Dead");
	public static readonly int idAttack = Animator.StringToHash ("Attack");
	public static readonly int idIdle = Animator.StringToHash("Idle");
	public static readonly int idIdle1 = Animator.StringToHash("Idle1");
	public static readonly int idIdle2 = Animator.StringToHash("Idle2");
	public static readonly int idIdle3 = Animator.StringToHash("Idle3");
	public static readonly int idSpeed = Animator.StringToHash("Speed");
	/// <summary>
	/// StringToHash is case-sensitive, so this lowercase name must match the animator parameter
	/// exactly.
	/// </summary>
	public static readonly int idRandom = Animator.StringToHash("random");
	public const string poolParticles = "particles";
	public const string sfxCategory = "SFX";
	public const string musicCategory = "Music";

}
