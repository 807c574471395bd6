/*
 * Marks a field with an optional category name; the parameterless constructor leaves Category
 * null.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field)]
public class DatabaseEntryFilterAttribute : PropertyAttribute {

	public string Category;

	public DatabaseEntryFilterAttribute() {
		Category = null;
	}

	public DatabaseEntryFilterAttribute(string _categoryName) {
		Category = _categoryName;
	}

}
