/*
 * Describes an axis-aligned rectangle as a location vector and a size vector, where the size may
 * be negative. GetPositiveRectangle normalizes it. Contains, GetDistance and the intersection
 * operator all work on that normalized form, so they give the same answer for either orientation.
 * The explicit casts to and from RectangleF connect it to GDI+, narrowing to float on the way out.
 * The * and / operators scale location and size together.
 */
using System;
using System.Drawing;

namespace JalveVex.Framework.Drawing
{
	/// <summary>
	/// A rectangle in internal units: its top left corner (Location) and its Size.
	/// </summary>
	[Serializable]
	public struct VectorRectangle
	{
		/// <summary>
		/// Only the rectangle with all four values zero counts as Empty. A zero-size rectangle
		/// anywhere else is not IsEmpty.
		/// </summary>
		public static readonly VectorRectangle Empty = new VectorRectangle(0, 0, 0, 0);

		private Vector location;
		private Vector size;

		public VectorRectangle(double x, double y, double width, double height)
		{
			location = new Vector(x, y);
			size = new Vector(width, height);
		}

		public VectorRectangle(Vector location, Vector size)
		{
			this.location = location;
			this.size = size;
		}

		public VectorRectangle(RectangleF rectangle)
			: this(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height)
		{
		}

		public Vector Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
			}
		}

		public Vector Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public double X
		{
			get
			{
				return location.X;
			}
		}

		public double Y
		{
			get
			{
				return location.Y;
			}
		}

		public double Width
		{
			get
			{
				return size.X;
			}
		}

		public double Height
		{
			get
			{
				return size.Y;
			}
		}

		public double Left
		{
			get
			{
				return location.X;
			}
		}

		public double Top
		{
			get
			{
				return location.Y;
			}
		}

		/// <summary>
		/// With a negative width, Right lies left of Left: (10, 0, -4, 0) has Right 6.
		/// </summary>
		public double Right
		{
			get
			{
				return location.X + size.X;
			}
		}

		public double Bottom
		{
			get
			{
				return location.Y + size.Y;
			}
		}

		public Vector TopLeft
		{
			get
			{
				return location;
			}
		}

		public Vector BottomRight
		{
			get
			{
				return location + size;
			}
		}

		public Vector Center
		{
			get
			{
				return location + size / 2;
			}
		}

		public double CenterX
		{
			get
			{
				return location.X + size.X / 2;
			}
		}

		public double CenterY
		{
			get
			{
				return location.Y + size.Y / 2;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return this == Empty;
			}
		}

		/// <summary>
		/// The same rectangle with a positive width and height.
		/// </summary>
		public VectorRectangle GetPositiveRectangle()
		{
			// (10, 10, -4, 6) spans x from 6 to 10, so it becomes (6, 10, 4, 6). A rectangle that
			// is already positive comes back unchanged.
			return new VectorRectangle(Math.Min(Left, Right), Math.Min(Top, Bottom), Math.Abs(Width), Math.Abs(Height));
		}

		public bool Contains(Vector point)
		{
			VectorRectangle r = GetPositiveRectangle();
			// Points on the edges count as inside.
			return point.X >= r.Left && point.X <= r.Right && point.Y >= r.Top && point.Y <= r.Bottom;
		}

		/// <summary>
		/// The distance from the point to the nearest point of the rectangle, 0 inside.
		/// </summary>
		public double GetDistance(Vector point)
		{
			VectorRectangle r = GetPositiveRectangle();
			// Each axis gap is zero when the point lies between that axis's edges. For (0, 0, 10,
			// 10) and the point (13, 14), dx = 3 and dy = 4, so the distance is 5.
			double dx = Math.Max(0, Math.Max(r.Left - point.X, point.X - r.Right));
			double dy = Math.Max(0, Math.Max(r.Top - point.Y, point.Y - r.Bottom));
			return Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// The intersection, or Empty when the two do not meet.
		/// </summary>
		public static VectorRectangle operator &(VectorRectangle a, VectorRectangle b)
		{
			a = a.GetPositiveRectangle();
			b = b.GetPositiveRectangle();
			double left = Math.Max(a.Left, b.Left);
			double top = Math.Max(a.Top, b.Top);
			double right = Math.Min(a.Right, b.Right);
			double bottom = Math.Min(a.Bottom, b.Bottom);
			// The comparison is strict, so rectangles that only touch give a zero-width or
			// zero-height rectangle rather than Empty. For example, (0, 0, 10, 10) & (5, 5, 10,
			// 10) gives (5, 5, 5, 5).
			if (right < left || bottom < top)
			{
				return Empty;
			}
			return new VectorRectangle(left, top, right - left, bottom - top);
		}

		public static VectorRectangle operator *(VectorRectangle r, double k)
		{
			// Scaling both location and size scales about the origin, as when converting between
			// units: (1, 1, 2, 2) * 300 is (300, 300, 600, 600).
			return new VectorRectangle(r.location * k, r.size * k);
		}

		public static VectorRectangle operator /(VectorRectangle r, double k)
		{
			return new VectorRectangle(r.location / k, r.size / k);
		}

		public static bool operator ==(VectorRectangle a, VectorRectangle b)
		{
			return a.location == b.location && a.size == b.size;
		}

		public static bool operator !=(VectorRectangle a, VectorRectangle b)
		{
			return !(a == b);
		}

		public static explicit operator RectangleF(VectorRectangle r)
		{
			// Each value narrows to float, so very large or finely fractional values lose
			// precision on their way to GDI+.
			return new RectangleF((float)r.X, (float)r.Y, (float)r.Width, (float)r.Height);
		}

		public static explicit operator VectorRectangle(RectangleF r)
		{
			return new VectorRectangle(r);
		}

		public override bool Equals(object obj)
		{
			return obj is VectorRectangle && this == (VectorRectangle)obj;
		}

		public override int GetHashCode()
		{
			// Equal rectangles hash equally, since Vector hashes its two doubles by value.
			return location.GetHashCode() ^ (size.GetHashCode() * 17);
		}

		public override string ToString()
		{
			return location + "; " + size;
		}
	}
}
