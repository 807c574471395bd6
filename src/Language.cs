using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The game's texts by key, in the current language. They are read from Resources/Language.json:
/// { "EN": { "reverseWrap": false, "strings": { "key": "text", ... } }, "RU": { ... } }.
/// A key the current language lacks gives "#!#" and the key; a language the file lacks shows the
/// English texts.
/// </summary>
public static class Language
{
	public const string MissingMark = "#!#";
	private const string PrefsKey = "language";
	private const string FileName = "Language";

	private class LanguageTable
	{
		public bool reverseWrap { get; set; }
		public Dictionary<string, string> strings { get; set; }
	}

	private static Dictionary<string, LanguageTable> tables;
	private static LanguageTable current;
	private static LanguageCode currentLanguage;

	public static LanguageCode CurrentLanguage
	{
		get
		{
			if( current == null ) CheckLanguageSettings();
			return currentLanguage;
		}
	}

	/// <summary>
	/// True for languages whose lines are wrapped again after their text is set.
	/// </summary>
	public static bool ReverseWrap
	{
		get
		{
			if( current == null ) CheckLanguageSettings();
			return current.reverseWrap;
		}
	}

	/// <summary>
	/// Picks the language chosen before (kept in PlayerPrefs), else the device's language if the
	/// game has it, else English. The receivers are told when this changes the language.
	/// </summary>
	public static void CheckLanguageSettings()
	{
		LanguageCode code;
		string saved = PlayerPrefs.GetString( PrefsKey, string.Empty );
		if( !Enum.TryParse( saved, out code ) || !Tables.ContainsKey( code.ToString() ) )
		{
			code = FromSystem( Application.systemLanguage );
		}
		bool changed = current != null && code != currentLanguage;
		Apply( code );
		if( changed ) LanguageReciever.OnChangedLanguage( code );
	}

	/// <summary>
	/// Makes _code the language, keeps the choice and tells every receiver.
	/// </summary>
	public static void SwitchLanguage( LanguageCode _code )
	{
		Apply( _code );
		PlayerPrefs.SetString( PrefsKey, _code.ToString() );
		PlayerPrefs.Save();
		LanguageReciever.OnChangedLanguage( _code );
	}

	/// <summary>
	/// The text of _tag, with {0}, {1}... filled from _args when there are any.
	/// </summary>
	public static string Get( string _tag, params object[] _args )
	{
		if( string.IsNullOrEmpty( _tag ) ) return string.Empty;
		if( current == null ) CheckLanguageSettings();
		string text;
		if( current.strings == null || !current.strings.TryGetValue( _tag, out text ) )
			text = MissingMark + _tag;
		return _args != null && _args.Length > 0 ? Format( text, _args ) : text;
	}

	public static string Format( string _format, params object[] _args )
	{
		return string.Format( _format, _args );
	}

	private static void Apply( LanguageCode _code )
	{
		LanguageTable table;
		if( !Tables.TryGetValue( _code.ToString(), out table ) && !Tables.TryGetValue( LanguageCode.EN.ToString(), out table ) )
			table = new LanguageTable { strings = new Dictionary<string, string>() };
		currentLanguage = _code;
		current = table;
	}

	private static LanguageCode FromSystem( SystemLanguage _language )
	{
		LanguageCode code;
		switch( _language )
		{
			case SystemLanguage.Russian: code = LanguageCode.RU; break;
			case SystemLanguage.German:  code = LanguageCode.DE; break;
			case SystemLanguage.Korean:  code = LanguageCode.KO; break;
			default:                     code = LanguageCode.EN; break;
		}
		return Tables.ContainsKey( code.ToString() ) ? code : LanguageCode.EN;
	}

	private static Dictionary<string, LanguageTable> Tables
	{
		get
		{
			if( tables == null )
			{
				TextAsset file = Resources.Load<TextAsset>( FileName );
				tables = file != null && !string.IsNullOrEmpty( file.text )
					? JsonSerializer.Deserialize<Dictionary<string, LanguageTable>>( file.text )
					: new Dictionary<string, LanguageTable>();
				if( tables.Count == 0 ) Debug.LogError( "No texts in Resources/" + FileName + ".json" );
			}
			return tables;
		}
	}
}
