/*
 * Holds a two-dimensional value in internal units that serves both as a point and as a size. It
 * has component-wise arithmetic and exact equality. VectorConverter gives it the text form "X; Y"
 * in the invariant culture. Because that converter accepts strings, XSerializationManager treats a
 * Vector as a simple value and stores it as that text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace JalveVex.Framework.Drawing
{
	/// <summary>
	/// A point or a size in internal units; X and Y are read as Width and Height too.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(VectorConverter))]
	public struct Vector
	{
		public static readonly Vector Empty = new Vector(0, 0);

		private double x;
		private double y;

		public Vector(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public double X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}

		public double Y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}

		/// <summary>
		/// Hidden keeps this alias of X out of the property grid and out of serialization, so the
		/// value is not stored twice. Height works the same way.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double Width
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double Height
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}

		/// <summary>
		/// The vector measured in the unit to, when it is measured in the unit from.
		/// </summary>
		public Vector ConvertUnits(Unit from, Unit to)
		{
			// Scales by the ratio of the two units' K values. For example, (1, 2) in inches
			// becomes (1, 2) * 300 / 1 = (300, 600) in internal units, and 25.4 millimetres
			// becomes 1 inch.
			return this * (from.K / to.K);
		}

		public static Vector operator +(Vector a, Vector b)
		{
			return new Vector(a.x + b.x, a.y + b.y);
		}

		public static Vector operator -(Vector a, Vector b)
		{
			return new Vector(a.x - b.x, a.y - b.y);
		}

		public static Vector operator -(Vector a)
		{
			return new Vector(-a.x, -a.y);
		}

		public static Vector operator *(Vector a, double k)
		{
			return new Vector(a.x * k, a.y * k);
		}

		public static Vector operator /(Vector a, double k)
		{
			return new Vector(a.x / k, a.y / k);
		}

		public static bool operator ==(Vector a, Vector b)
		{
			// Compares the doubles exactly, so two results that differ only in the last bit are
			// unequal.
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Vector a, Vector b)
		{
			return !(a == b);
		}

		public static explicit operator Vector(PointF point)
		{
			return new Vector(point.X, point.Y);
		}

		public override bool Equals(object obj)
		{
			return obj is Vector && this == (Vector)obj;
		}

		public override int GetHashCode()
		{
			// Equal vectors hash equally. Multiplying one part makes (a, b) and (b, a) hash
			// differently in general, which plain XOR would not.
			return x.GetHashCode() ^ (y.GetHashCode() * 31);
		}

		public override string ToString()
		{
			// The invariant culture keeps the decimal point a dot, so the ';' separator never
			// meets a decimal comma and ConvertFrom can split the text back.
			return string.Format(CultureInfo.InvariantCulture, "{0}; {1}", x, y);
		}
	}

	/// <summary>
	/// Shows a vector as "X; Y" and makes one from that text or from its X and Y.
	/// </summary>
	public class VectorConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = value as string;
			if (s == null)
				return base.ConvertFrom(context, culture, value);
			// For example, "1.5; 2" splits into "1.5" and " 2", and double.Parse accepts the
			// leading space. Text without a ';' throws IndexOutOfRangeException, and an unreadable
			// number throws FormatException.
			string[] parts = s.Split(';');
			return new Vector(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is Vector)
				return value.ToString();
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			// Together with CreateInstance, this means an edit of X or Y in the expanded grid row
			// builds a new Vector from both values, which is assigned back as a whole.
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
		{
			return new Vector((double)propertyValues["X"], (double)propertyValues["Y"]);
		}
	}
}
