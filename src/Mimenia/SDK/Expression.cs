using System;
using UnityEngine;

namespace Mimenia.SDK
{
	/// <summary>
	/// A formula kept as text, such as "ceil(L/5)", evaluated with named arguments. It supports
	/// + - * / ^, parentheses, ceil, floor and round; names may be several letters long. The text
	/// is parsed once and again only after it changes. An argument not given counts as 0; an empty
	/// formula gives 0.
	/// </summary>
	[Serializable]
	public class Expression
	{
		[SerializeField]
		private string formula;

		[NonSerialized]
		private B83.ExpressionParser.Expression parsed;
		[NonSerialized]
		private string parsedFormula;

		public Expression( string _formula )
		{
			formula = _formula;
		}

		public string Formula
		{
			get { return formula; }
			set { formula = value; }
		}

		/// <summary>
		/// A named value for one evaluation.
		/// </summary>
		public struct Arg
		{
			public string Name;
			public float Value;

			public Arg( string _name, float _value )
			{
				Name  = _name;
				Value = _value;
			}

			public static Arg Make( string _name, float _value )
			{
				return new Arg( _name, _value );
			}
		}

		public float Evaluate( params Arg[] _args )
		{
			if( string.IsNullOrEmpty( formula ) ) return 0;
			try
			{
				if( parsed == null || parsedFormula != formula )
				{
					parsed        = B83.ExpressionParser.Expression.Parse( formula );
					parsedFormula = formula;
				}
				foreach( var parameter in parsed.Parameters.Values )
					parameter.Value = 0;
				if( _args != null )
					foreach( Arg arg in _args )
					{
						B83.ExpressionParser.Parameter parameter;
						if( arg.Name != null && parsed.Parameters.TryGetValue( arg.Name, out parameter ) )
							parameter.Value = arg.Value;
					}
				return (float)parsed.Value;
			}
			catch( Exception ex )
			{
				parsed = null;
				Debug.LogError( "Expression \"" + formula + "\" failed: " + ex.Message );
				return 0;
			}
		}

		/// <summary>
		/// Evaluate rounded to the nearest whole number.
		/// </summary>
		public int EvaluateToInt( params Arg[] _args )
		{
			return (int)Math.Round( Evaluate( _args ) );
		}

		public override string ToString()
		{
			return formula;
		}
	}

	/// <summary>
	/// Names an argument an Expression field is evaluated with, its usual value and meaning. A
	/// field carries one per argument.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public class ExpressionArgumentAttribute : Attribute
	{
		public readonly string Name;
		public readonly float DefaultValue;
		public readonly string Description;

		public ExpressionArgumentAttribute( string _name, float _defaultValue, string _description )
		{
			Name         = _name;
			DefaultValue = _defaultValue;
			Description  = _description;
		}
	}
}
