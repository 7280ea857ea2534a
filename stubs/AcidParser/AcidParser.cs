// Stand-in for the outside math-expression library Acid_Library, which no registry serves:
// only the members that the formula console calls, evaluating formulas for real.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Acid_Library
{
	/// <summary>
	/// Evaluates formulas of decimal numbers, + - * / ^, parentheses, unary minus,
	/// the functions sqrt, sin, cos, tan, log (base 10), exp, abs and the constants pi and e.
	/// </summary>
	public class AcidParser
	{
		private static readonly Dictionary<string, Func<double, double>> Functions = new Dictionary<string, Func<double, double>>
		{
			{ "sqrt", Math.Sqrt }, { "sin", Math.Sin }, { "cos", Math.Cos }, { "tan", Math.Tan },
			{ "log", Math.Log10 }, { "exp", Math.Exp }, { "abs", Math.Abs }
		};

		private readonly string m_user;
		private readonly string m_serial;

		private string m_formula;
		private int m_pos;

		public AcidParser(string user, string serial)
		{
			m_user = user;
			m_serial = serial;
		}

		/// <summary>
		/// Returns the formula's value as text, or an error text for an empty or malformed formula.
		/// </summary>
		public string ParseAdvanced(string formula)
		{
			if (string.IsNullOrWhiteSpace(formula))
				return "Error: empty formula";
			m_formula = formula;
			m_pos = 0;
			try
			{
				double value = Sum();
				if (Peek() != '\0')
					throw new FormatException("unexpected '" + Peek() + "' at position " + (m_pos + 1));
				return value.ToString(CultureInfo.InvariantCulture);
			}
			catch (FormatException e)
			{
				return "Error: " + e.Message;
			}
		}

		// Skips white space and returns the next character, or '\0' at the end.
		private char Peek()
		{
			while (m_pos < m_formula.Length && char.IsWhiteSpace(m_formula[m_pos]))
				m_pos++;
			return m_pos < m_formula.Length ? m_formula[m_pos] : '\0';
		}

		private bool Eat(char c)
		{
			if (Peek() != c)
				return false;
			m_pos++;
			return true;
		}

		private double Sum()
		{
			double value = Product();
			while (true)
			{
				if (Eat('+'))
					value += Product();
				else if (Eat('-'))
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
				if (Eat('*'))
					value *= Unary();
				else if (Eat('/'))
					value /= Unary();
				else
					return value;
			}
		}

		// Unary minus binds looser than ^, so that -2^2 is -4.
		private double Unary()
		{
			if (Eat('-'))
				return -Unary();
			return Power();
		}

		// ^ is right associative: 2^3^2 is 2^9.
		private double Power()
		{
			double value = Atom();
			return Eat('^') ? Math.Pow(value, Unary()) : value;
		}

		private double Atom()
		{
			char c = Peek();
			int start = m_pos;
			if (Eat('('))
			{
				double value = Sum();
				if (!Eat(')'))
					throw new FormatException("missing ')'");
				return value;
			}
			if (char.IsDigit(c) || c == '.')
			{
				while (m_pos < m_formula.Length && (char.IsDigit(m_formula[m_pos]) || m_formula[m_pos] == '.'))
					m_pos++;
				double number;
				if (!double.TryParse(m_formula.Substring(start, m_pos - start), NumberStyles.AllowDecimalPoint,
					CultureInfo.InvariantCulture, out number))
					throw new FormatException("bad number at position " + (start + 1));
				return number;
			}
			if (char.IsLetter(c))
			{
				while (m_pos < m_formula.Length && char.IsLetter(m_formula[m_pos]))
					m_pos++;
				string name = m_formula.Substring(start, m_pos - start).ToLowerInvariant();
				if (name == "pi")
					return Math.PI;
				if (name == "e")
					return Math.E;
				if (!Functions.ContainsKey(name))
					throw new FormatException("unknown name '" + name + "'");
				if (Peek() != '(')
					throw new FormatException("'(' expected after " + name);
				return Functions[name](Atom());
			}
			if (c == '\0')
				throw new FormatException("unexpected end of formula");
			throw new FormatException("unexpected '" + c + "' at position " + (m_pos + 1));
		}
	}
}
