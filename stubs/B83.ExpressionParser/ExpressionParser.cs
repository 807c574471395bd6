// Stands in for B83.ExpressionParser (Bunny83's expression parser): parses a formula once into a
// tree and evaluates it on demand with the current parameter values. Supports + - * / ^ (power,
// right-associative), unary minus and plus, parentheses, decimal numbers, named parameters
// (any identifier that is not a function), and the functions ceil, floor, round, abs, sqrt,
// min and max (min/max take one or more arguments).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace B83.ExpressionParser
{
	public class ParseException : Exception
	{
		public ParseException(string message) : base(message) { }
	}

	/// <summary>A named value used by an expression; set Value before reading Expression.Value.</summary>
	public class Parameter
	{
		public string Name { get; private set; }
		public double Value { get; set; }

		public Parameter(string name)
		{
			Name = name;
		}
	}

	public class Expression
	{
		readonly Func<double> root;

		/// <summary>Every parameter the formula names, by name (case-sensitive).</summary>
		public readonly Dictionary<string, Parameter> Parameters;

		internal Expression(Func<double> root, Dictionary<string, Parameter> parameters)
		{
			this.root = root;
			Parameters = parameters;
		}

		/// <summary>Evaluates the formula with the parameters' current values.</summary>
		public double Value
		{
			get { return root(); }
		}

		public static Expression Parse(string expression)
		{
			return new ExpressionParser().EvaluateExpression(expression);
		}
	}

	public class ExpressionParser
	{
		string text;
		int pos;
		Dictionary<string, Parameter> parameters;

		public Expression EvaluateExpression(string expression)
		{
			if (expression == null)
				throw new ParseException("No expression given");
			text = expression;
			pos = 0;
			parameters = new Dictionary<string, Parameter>();
			Func<double> root = ParseSum();
			SkipSpaces();
			if (pos < text.Length)
				throw new ParseException("Unexpected '" + text[pos] + "' at " + pos + " in \"" + text + "\"");
			return new Expression(root, parameters);
		}

		void SkipSpaces()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		bool Take(char c)
		{
			SkipSpaces();
			if (pos < text.Length && text[pos] == c)
			{
				pos++;
				return true;
			}
			return false;
		}

		// sum := product (('+' | '-') product)*
		Func<double> ParseSum()
		{
			Func<double> left = ParseProduct();
			while (true)
			{
				if (Take('+'))
				{
					Func<double> a = left, b = ParseProduct();
					left = () => a() + b();
				}
				else if (Take('-'))
				{
					Func<double> a = left, b = ParseProduct();
					left = () => a() - b();
				}
				else
					return left;
			}
		}

		// product := unary (('*' | '/') unary)*
		Func<double> ParseProduct()
		{
			Func<double> left = ParseUnary();
			while (true)
			{
				if (Take('*'))
				{
					Func<double> a = left, b = ParseUnary();
					left = () => a() * b();
				}
				else if (Take('/'))
				{
					Func<double> a = left, b = ParseUnary();
					left = () => a() / b();
				}
				else
					return left;
			}
		}

		// unary := ('-' | '+') unary | power      (so -2^2 is -(2^2))
		Func<double> ParseUnary()
		{
			if (Take('-'))
			{
				Func<double> a = ParseUnary();
				return () => -a();
			}
			if (Take('+'))
				return ParseUnary();
			return ParsePower();
		}

		// power := primary ('^' unary)?           (right-associative: 2^3^2 is 2^9)
		Func<double> ParsePower()
		{
			Func<double> b = ParsePrimary();
			if (Take('^'))
			{
				Func<double> e = ParseUnary();
				return () => Math.Pow(b(), e());
			}
			return b;
		}

		// primary := number | '(' sum ')' | function '(' sum (',' sum)* ')' | parameter
		Func<double> ParsePrimary()
		{
			SkipSpaces();
			if (pos >= text.Length)
				throw new ParseException("Unexpected end of \"" + text + "\"");

			if (Take('('))
			{
				Func<double> inner = ParseSum();
				if (!Take(')'))
					throw new ParseException("Missing ')' in \"" + text + "\"");
				return inner;
			}

			char c = text[pos];
			if (char.IsDigit(c) || c == '.')
			{
				int start = pos;
				while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
					pos++;
				// An exponent such as 1e3 or 2.5E-2.
				if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
				{
					int save = pos++;
					if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
						pos++;
					if (pos < text.Length && char.IsDigit(text[pos]))
						while (pos < text.Length && char.IsDigit(text[pos]))
							pos++;
					else
						pos = save;
				}
				double number;
				if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					throw new ParseException("Bad number \"" + text.Substring(start, pos - start) + "\"");
				return () => number;
			}

			if (char.IsLetter(c) || c == '_')
			{
				int start = pos;
				while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
					pos++;
				string name = text.Substring(start, pos - start);

				SkipSpaces();
				if (pos < text.Length && text[pos] == '(')
					return ParseFunction(name);

				// In this stub every name that is not a function becomes a parameter, so PI or e
				// reads as 0 until it is set; the published parser defines both as constants.
				Parameter p;
				if (!parameters.TryGetValue(name, out p))
				{
					p = new Parameter(name);
					parameters.Add(name, p);
				}
				return () => p.Value;
			}

			throw new ParseException("Unexpected '" + c + "' at " + pos + " in \"" + text + "\"");
		}

		Func<double> ParseFunction(string name)
		{
			Take('(');
			var args = new List<Func<double>>();
			if (!Take(')'))
			{
				do
					args.Add(ParseSum());
				while (Take(','));
				if (!Take(')'))
					throw new ParseException("Missing ')' after arguments of " + name + " in \"" + text + "\"");
			}

			Func<double>[] a = args.ToArray();
			// This stub knows only ceil, floor, round, abs, sqrt, min and max, so sin, cos or tan
			// throw ParseException here; the published parser also offers trigonometric functions.
			switch (name.ToLowerInvariant())
			{
				case "ceil": One(name, a); return () => Math.Ceiling(a[0]());
				case "floor": One(name, a); return () => Math.Floor(a[0]());
				case "round": One(name, a); return () => Math.Round(a[0]());
				case "abs": One(name, a); return () => Math.Abs(a[0]());
				case "sqrt": One(name, a); return () => Math.Sqrt(a[0]());
				case "min":
					AtLeastOne(name, a);
					return () =>
					{
						double r = a[0]();
						for (int i = 1; i < a.Length; i++) r = Math.Min(r, a[i]());
						return r;
					};
				case "max":
					AtLeastOne(name, a);
					return () =>
					{
						double r = a[0]();
						for (int i = 1; i < a.Length; i++) r = Math.Max(r, a[i]());
						return r;
					};
			}
			throw new ParseException("Unknown function " + name + " in \"" + text + "\"");
		}

		void One(string name, Func<double>[] args)
		{
			if (args.Length != 1)
				throw new ParseException(name + " takes one argument in \"" + text + "\"");
		}

		void AtLeastOne(string name, Func<double>[] args)
		{
			if (args.Length < 1)
				throw new ParseException(name + " takes at least one argument in \"" + text + "\"");
		}
	}
}
