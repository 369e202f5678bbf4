/*
 * Evaluates a formula by recursive descent over its text on every Evaluate call, with no parsing
 * kept between calls. A fresh Parser holds the text, the passed arguments and a cursor that every
 * parse method advances. Each method parses one precedence level: Sum calls Product, Product calls
 * Unary, Unary calls Power and Power calls Primary. Primary goes back to Sum for parentheses and
 * function arguments. Evaluate then requires the cursor to have reached the end, so leftover text
 * is an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A formula set in the inspector, such as "min( 60 + C * 60, 18000)" or "50 + 25*(R*3+L^1.3)":
/// numbers, named arguments (case-sensitive), + - * /, ^ as power, parentheses, unary minus and the
/// functions min, max, clamp and round. An empty formula is 0, and an argument
/// not passed counts as 0.
/// </summary>
[Serializable]
public class Expression
{
	/// <summary>
	/// A named value a formula reads.
	/// </summary>
	public struct Arg
	{
		public string Name;
		public float Value;

		public Arg(string _name, float _value)
		{
			Name = _name;
			Value = _value;
		}
	}

	[SerializeField]
	private string formula;

	public Expression(string _formula)
	{
		formula = _formula;
	}

	public float Evaluate(params Arg[] _args)
	{
		if (string.IsNullOrEmpty(formula) || formula.Trim().Length == 0)
			return 0f;
		var parser = new Parser { Text = formula, Args = _args };
		// Sum parses as much as it can; for "2 3" it stops after 2, and the check below throws on
		// '3'.
		double result = parser.Sum();
		parser.SkipSpace();
		if (parser.Pos < formula.Length)
			throw new FormatException("Unexpected '" + formula[parser.Pos] + "' in formula " + formula);
		return (float)result;
	}

	public int EvaluateToInt(params Arg[] _args)
	{
		// Mathf.RoundToInt sends halves to the even number, so a result of 2.5 gives 2.
		return Mathf.RoundToInt(Evaluate(_args));
	}

	public override string ToString()
	{
		return formula;
	}

	private class Parser
	{
		public string Text;
		public Arg[] Args;
		public int Pos;

		public void SkipSpace()
		{
			while (Pos < Text.Length && char.IsWhiteSpace(Text[Pos]))
				Pos++;
		}

		/// <summary>
		/// Skips spaces first, so tokens may be spaced freely; on a mismatch the cursor stays after
		/// the spaces.
		/// </summary>
		private bool Take(char _char)
		{
			SkipSpace();
			if (Pos < Text.Length && Text[Pos] == _char)
			{
				Pos++;
				return true;
			}
			return false;
		}

		public double Sum()
		{
			double value = Product();
			// Loops rather than recursing, so + and - group to the left: "10 - 2 - 3" is 5.
			while (true)
			{
				if (Take('+'))
					value += Product();
				else if (Take('-'))
					value -= Product();
				else
					return value;
			}
		}

		private double Product()
		{
			double value = Unary();
			while (true)
			{
				if (Take('*'))
					value *= Unary();
				else if (Take('/'))
					value /= Unary();
				else
					return value;
			}
		}

		private double Unary()
		{
			if (Take('-'))
				return -Unary();
			if (Take('+'))
				return Unary();
			return Power();
		}

		// Power binds tighter than unary minus on its left and is right-associative: -2^2 = -4, 2^3^2 = 512.
		private double Power()
		{
			double value = Primary();
			if (Take('^'))
				return Math.Pow(value, Unary());
			return value;
		}

		private double Primary()
		{
			SkipSpace();
			if (Take('('))
			{
				double value = Sum();
				Expect(')');
				return value;
			}
			int start = Pos;
			// A number has to start with a digit or '.', so names cannot start with a digit.
			if (Pos < Text.Length && (char.IsDigit(Text[Pos]) || Text[Pos] == '.'))
			{
				while (Pos < Text.Length && (char.IsDigit(Text[Pos]) || Text[Pos] == '.'))
					Pos++;
				return double.Parse(Text.Substring(start, Pos - start), CultureInfo.InvariantCulture);
			}
			while (Pos < Text.Length && (char.IsLetterOrDigit(Text[Pos]) || Text[Pos] == '_'))
				Pos++;
			if (Pos == start)
				throw new FormatException("Unexpected " + (Pos < Text.Length ? "'" + Text[Pos] + "'" : "end") + " in formula " + Text);
			string name = Text.Substring(start, Pos - start);
			if (Take('('))
			{
				var args = new List<double>();
				// With "f()" the function gets an empty argument list.
				if (!Take(')'))
				{
					do
						args.Add(Sum());
					while (Take(','));
					Expect(')');
				}
				return Call(name, args);
			}
			// The first argument with a matching name wins, and the match is case-sensitive.
			if (Args != null)
				foreach (var arg in Args)
					if (arg.Name == name)
						return arg.Value;
			return 0;
		}

		private void Expect(char _char)
		{
			if (!Take(_char))
				throw new FormatException("Expected '" + _char + "' in formula " + Text);
		}

		private double Call(string _name, List<double> _args)
		{
			// Function names match in any case, unlike argument names.
			switch (_name.ToLowerInvariant())
			{
				case "min":
					return Math.Min(_args[0], _args[1]);
				case "max":
					return Math.Max(_args[0], _args[1]);
				case "clamp":
					// For example, clamp(15, 0, 10) gives max(15, 0) = 15, then min(15, 10) = 10.
					return Math.Min(Math.Max(_args[0], _args[1]), _args[2]);
				case "round":
					// Math.Round sends halves to the even number: round(2.5) is 2.
					return Math.Round(_args[0]);
			}
			throw new FormatException("Unknown function " + _name + " in formula " + Text);
		}
	}
}

/// <summary>
/// Names an argument the Expression field's formula may use, with a sample value and a description
/// for the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class ExpressionArgumentAttribute : Attribute
{
	public readonly string Name;
	public readonly double Sample;
	public readonly string Description;

	public ExpressionArgumentAttribute(string _name, double _sample, string _description)
	{
		Name = _name;
		Sample = _sample;
		Description = _description;
	}
}
