/// <summary>
/// Languages of the game's texts.
/// </summary>
public enum LanguageCode : byte {
	EN = 0,
	RU,
	DE,
	KO
}
