/*
 * Keeps a static list of enabled receivers, added on enable and removed on disable, so
 * OnChangedLanguage can pass a new language code to every active one.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class LanguageReciever : MonoBehaviour, __ILanguageReciever {
	private static List<LanguageReciever> Existing = new List<LanguageReciever>();

	protected virtual void OnEnable() {
		Existing.Add(this);
	}

	protected virtual void OnDisable() {
		Existing.Remove(this);
	}

	public static void OnChangedLanguage(LanguageCode _code) {
		foreach(LanguageReciever existing in Existing) {
			existing.ChangedLanguage(_code);
		}
	}
	public abstract void ChangedLanguage(LanguageCode _code);
}
