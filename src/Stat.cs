/*
 * Defines small serializable data shapes: an id and amount pair, a property attribute carrying a
 * System.Type, and a stat modifier that names a stat, how it applies and by how much.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Stack {
	public int id;
	public int amount;
	public Stack (int id = 0, int amount = 0) {
		this.id = id;
		this.amount = amount;
	}
}

public class IdAttribute : PropertyAttribute {
	public System.Type type;
	
	public IdAttribute(System.Type type) {
		this.type = type;
	}
}

[System.Serializable]
public class Stat {
	
	public enum Identifier {
		None,
		Health,
		Damage,
		Range, 
		DamageReduction,
		DamageMultiplier
	}

	public enum Modifier {
		Add,
		Add_Percent
	}
	
	public Identifier	identifier;
	public Modifier	  	modifier;
	public int	   		amount;
	public Stat (Identifier identifier, Modifier modifier, int amount) {
		this.identifier = identifier;
		this.modifier	= modifier;
		this.amount = amount;
	}
	/// <summary>
	/// Stat is a class, so plain assignment shares one instance; GetCopy gives an independent one
	/// whose edits leave the source unchanged.
	/// </summary>
	public Stat GetCopy ()
	{
		return new Stat (identifier, modifier, amount);
	}
}
