using System;
using System.ComponentModel;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model;

namespace JalveVex.Instrumentation.Model
{
	/// <summary>
	/// A value on the scale it lies in, shown by its needles. The mouse drags it by its active
	/// needles in Step increments; Hot while the pointer is over them, Pressed while held there.
	/// </summary>
	public abstract class SliderBase : Composite
	{
		private double value;
		private double step = 1;
		private bool hot;
		private bool pressed;

		public event PropertyEventHandler ValueChanged;

		public double Value
		{
			get
			{
				return value;
			}
			set
			{
				if (this.value != value)
				{
					this.value = value;
					if (ValueChanged != null)
						ValueChanged(this, PropertyEventArgs.Empty);
				}
			}
		}

		public double Step
		{
			get
			{
				return step;
			}
			set
			{
				step = value;
			}
		}

		/// <summary>
		/// The scale the slider lies in, or null.
		/// </summary>
		[Browsable(false)]
		public IScale Scale
		{
			get
			{
				return Parent == null ? null : Parent.FindAncestor<IScale>();
			}
		}

		/// <summary>
		/// The point of the value on the guide.
		/// </summary>
		[Browsable(false)]
		public Vector Center
		{
			get
			{
				return Scale == null ? Vector.Empty : Scale.GetPoint(value, 0);
			}
		}

		[Browsable(false)]
		public bool Hot
		{
			get
			{
				return hot;
			}
		}

		[Browsable(false)]
		public bool Pressed
		{
			get
			{
				return pressed;
			}
		}

		internal void SetState(bool hot, bool pressed)
		{
			this.hot = hot;
			this.pressed = pressed;
		}

		/// <summary>
		/// Whether an active needle of the slider holds the point.
		/// </summary>
		public bool HitTest(Vector point)
		{
			foreach (Element e in Elements)
			{
				Needle needle = e as Needle;
				if (needle != null && needle.Active && needle.Contains(point))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The value at the point's place along the guide, in Step increments within the scale.
		/// </summary>
		public double GetValueAt(Vector point)
		{
			IScale scale = Scale;
			Guide guide = FindAncestor<Guide>();
			if (scale == null || guide == null)
				return value;
			double v = scale.Minimum + guide.GetFraction(point) * (scale.Maximum - scale.Minimum);
			if (step > 0)
				v = scale.Minimum + Math.Round((v - scale.Minimum) / step) * step;
			return Math.Max(Math.Min(scale.Minimum, scale.Maximum), Math.Min(Math.Max(scale.Minimum, scale.Maximum), v));
		}
	}

	public class Slider : SliderBase
	{
	}
}
