/*
 * Provides a property attribute that stores the types passed to its constructor.
 */
using UnityEngine;

public class TypeSwitchAttribute : PropertyAttribute {

	public System.Type[] types;
	public TypeSwitchAttribute (params System.Type[] types) {
		this.types = types;
	}
	

}
