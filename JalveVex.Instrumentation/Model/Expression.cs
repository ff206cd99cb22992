using System;
using System.Globalization;
using System.Reflection;
using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Model
{
	public class ExpressionException : Exception
	{
		public ExpressionException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Evaluates an expression for an element: numbers (with px for pixels), "strings", names of
	/// the element's values or its parents' (Center, Minimum, Hot ...) or of other elements,
	/// member access (Instrument.Size), + - * / and parentheses, if(condition, a, b), and
	/// r(offset) or r(value, offset): the point of the slider's guide at its value (or the value
	/// given), moved offset across the guide.
	/// </summary>
	public class Expression
	{
		private string text;
		private int position;
		private Element context;

		private Expression(string text, Element context)
		{
			this.text = text;
			this.context = context;
		}

		public static object Evaluate(string text, Element context)
		{
			Expression e = new Expression(text, context);
			object result = e.Sum();
			e.Skip();
			if (e.position < text.Length)
				throw e.Error("unexpected '" + text[e.position] + "'");
			return result;
		}

		private ExpressionException Error(string message)
		{
			return new ExpressionException("Expression \"" + text + "\" of " + context.Name + ": " + message);
		}

		private void Skip()
		{
			while (position < text.Length && char.IsWhiteSpace(text[position]))
				position++;
		}

		private bool Take(char c)
		{
			Skip();
			if (position < text.Length && text[position] == c)
			{
				position++;
				return true;
			}
			return false;
		}

		private void Expect(char c)
		{
			if (!Take(c))
				throw Error("'" + c + "' expected");
		}

		private object Sum()
		{
			object result = Product();
			while (true)
			{
				if (Take('+'))
					result = Operate('+', result, Product());
				else if (Take('-'))
					result = Operate('-', result, Product());
				else
					return result;
			}
		}

		private object Product()
		{
			object result = Unary();
			while (true)
			{
				if (Take('*'))
					result = Operate('*', result, Unary());
				else if (Take('/'))
					result = Operate('/', result, Unary());
				else
					return result;
			}
		}

		private object Unary()
		{
			if (Take('-'))
				return Operate('*', Unary(), -1.0);
			return Primary();
		}

		private object Primary()
		{
			Skip();
			if (position >= text.Length)
				throw Error("value expected");
			char c = text[position];
			if (Take('('))
			{
				object inner = Sum();
				Expect(')');
				return inner;
			}
			if (c == '"')
			{
				int end = text.IndexOf('"', position + 1);
				if (end < 0)
					throw Error("string not closed");
				string s = text.Substring(position + 1, end - position - 1);
				position = end + 1;
				return s;
			}
			if (char.IsDigit(c) || c == '.')
			{
				int start = position;
				while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.'))
					position++;
				double number = double.Parse(text.Substring(start, position - start), CultureInfo.InvariantCulture);
				if (string.Compare(text, position, "px", 0, 2) == 0)
				{
					position += 2;
					number *= Unit.Pixel.K;
				}
				return number;
			}
			string name = Name();
			object value;
			if (Take('('))
				value = Call(name);
			else
				value = Lookup(name);
			while (Take('.'))
			{
				string member = Name();
				PropertyInfo p = value.GetType().GetProperty(member);
				if (p == null)
					throw Error("no " + member + " in " + name);
				value = p.GetValue(value, null);
			}
			return value;
		}

		private string Name()
		{
			Skip();
			int start = position;
			while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_'))
				position++;
			if (start == position)
				throw Error("name expected");
			return text.Substring(start, position - start);
		}

		/// <summary>
		/// A value of the element or of its parents, else the element of that name.
		/// </summary>
		private object Lookup(string name)
		{
			for (Element e = context; e != null; e = e.Parent)
			{
				PropertyInfo p = e.GetType().GetProperty(name);
				if (p != null)
					return p.GetValue(e, null);
			}
			Instrument instrument = context.GetInstrument();
			Element element = instrument == null ? null : instrument.GetByName(name);
			if (element == null)
				throw Error("unknown name " + name);
			return element;
		}

		private object Call(string name)
		{
			object[] args = new object[3];
			int count = 0;
			if (!Take(')'))
			{
				do
				{
					if (count == args.Length)
						throw Error("too many arguments");
					args[count++] = Sum();
				}
				while (Take(','));
				Expect(')');
			}
			if (name == "if" && count == 3)
				return ToBool(args[0]) ? args[1] : args[2];
			if (name == "r" && (count == 1 || count == 2))
			{
				SliderBase slider = context.FindAncestor<SliderBase>();
				if (slider == null || slider.Scale == null)
					throw Error("r() needs a slider in a scale");
				double value = count == 2 ? ToDouble(args[0]) : slider.Value;
				return slider.Scale.GetPoint(value, ToDouble(args[count - 1]));
			}
			throw Error("unknown function " + name + " of " + count + " arguments");
		}

		private double ToDouble(object value)
		{
			if (!(value is double))
				throw Error("a number expected");
			return (double)value;
		}

		private bool ToBool(object value)
		{
			if (!(value is bool))
				throw Error("a condition expected");
			return (bool)value;
		}

		private object Operate(char op, object a, object b)
		{
			if (a is double && b is double)
			{
				double x = (double)a, y = (double)b;
				return op == '+' ? x + y : op == '-' ? x - y : op == '*' ? x * y : x / y;
			}
			if (a is Vector && b is Vector && (op == '+' || op == '-'))
				return op == '+' ? (Vector)a + (Vector)b : (Vector)a - (Vector)b;
			if (a is Vector && b is double && (op == '*' || op == '/'))
				return op == '*' ? (Vector)a * (double)b : (Vector)a / (double)b;
			if (a is double && b is Vector && op == '*')
				return (Vector)b * (double)a;
			if (a is string && op == '+')
				return (string)a + b;
			throw Error("cannot " + op + " " + a + " and " + b);
		}
	}
}
