/// <summary>
/// Anything that redraws its texts when the language changes.
/// </summary>
public interface __ILanguageReciever
{
	void ChangedLanguage( LanguageCode _code );
}
