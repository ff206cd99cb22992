using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Model
{
	/// <summary>
	/// A part of an instrument, in the instrument's internal units. It draws with the style that
	/// Style names ("Default" when it names none); its expressions set its properties before it
	/// draws.
	/// </summary>
	public abstract class Element
	{
		private string name = "";
		private string style = "";
		private List<ExpressionBinding> expressions = new List<ExpressionBinding>();
		private Composite parent;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Style
		{
			get
			{
				return style;
			}
			set
			{
				style = value;
			}
		}

		public List<ExpressionBinding> Expressions
		{
			get
			{
				return expressions;
			}
		}

		[Browsable(false)]
		public Composite Parent
		{
			get
			{
				return parent;
			}
		}

		internal void SetParent(Composite parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// The nearest of this element and its parents that is a T, or null.
		/// </summary>
		public T FindAncestor<T>() where T : class
		{
			for (Element e = this; e != null; e = e.Parent)
			{
				if (e is T)
					return e as T;
			}
			return null;
		}

		public Instrument GetInstrument()
		{
			Element e = this;
			while (e.Parent != null)
				e = e.Parent;
			return e as Instrument;
		}

		protected Styles.Style GetDrawingStyle()
		{
			Instrument instrument = GetInstrument();
			return instrument == null ? null : instrument.GetStyle(style == "" ? "Default" : style);
		}

		protected Fill GetFill()
		{
			Styles.Style s = GetDrawingStyle();
			return s == null ? null : s.Fill;
		}

		protected Stroke GetStroke()
		{
			Styles.Style s = GetDrawingStyle();
			return s == null ? null : s.Stroke;
		}

		/// <summary>
		/// Sets each bound property to the value of its expression.
		/// </summary>
		public virtual void UpdateExpressions()
		{
			foreach (ExpressionBinding binding in expressions)
			{
				PropertyInfo property = GetType().GetProperty(binding.Property);
				if (property == null || !property.CanWrite)
					throw new ExpressionException("No property " + binding.Property + " to bind in " + Name);
				object value = Expression.Evaluate(binding.Expression, this);
				if (!property.PropertyType.IsInstanceOfType(value))
					throw new ExpressionException(binding.Property + " of " + Name + " cannot take " + binding.Expression);
				property.SetValue(this, value, null);
			}
		}

		public virtual void Paint(GraphicStream stream)
		{
		}

		public override string ToString()
		{
			return Name + " (" + GetType().Name + ")";
		}
	}

	/// <summary>
	/// An element that holds others and draws them after itself.
	/// </summary>
	public class Composite : Element
	{
		private ElementCollection elements;

		public Composite()
		{
			elements = new ElementCollection(this);
		}

		public ElementCollection Elements
		{
			get
			{
				return elements;
			}
		}

		public override void UpdateExpressions()
		{
			base.UpdateExpressions();
			foreach (Element e in elements)
				e.UpdateExpressions();
		}

		public override void Paint(GraphicStream stream)
		{
			foreach (Element e in elements)
				e.Paint(stream);
		}
	}

	/// <summary>
	/// The children of a composite: adding one makes the composite its parent.
	/// </summary>
	public class ElementCollection : Collection<Element>
	{
		private Composite owner;

		public ElementCollection(Composite owner)
		{
			this.owner = owner;
		}

		public void AddRange(Element[] elements)
		{
			foreach (Element e in elements)
				Add(e);
		}

		protected override void InsertItem(int index, Element item)
		{
			item.SetParent(owner);
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, Element item)
		{
			item.SetParent(owner);
			base.SetItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			this[index].SetParent(null);
			base.RemoveItem(index);
		}
	}

	/// <summary>
	/// Binds a property of an element to an expression.
	/// </summary>
	public class ExpressionBinding
	{
		private string property = "";
		private string expression = "";

		public ExpressionBinding()
		{
		}

		public ExpressionBinding(string property, string expression)
		{
			this.property = property;
			this.expression = expression;
		}

		public string Property
		{
			get
			{
				return property;
			}
			set
			{
				property = value;
			}
		}

		public string Expression
		{
			get
			{
				return expression;
			}
			set
			{
				expression = value;
			}
		}

		public override string ToString()
		{
			return property + " = " + expression;
		}
	}
}
