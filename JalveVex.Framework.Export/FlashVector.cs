/*
 * Holds a point or offset of a Flash document as whole twips in two longs, and converts
 * internal-unit vectors to it by rounding. It gives the arithmetic and equality the Flash writer
 * uses for path deltas and bounds. Equality and IsEmpty compare the exact integer coordinates, so
 * two vectors that round to the same twips are equal.
 */
using System;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Export
{
	//point of flash document in whole twips (20 twips a pixel)
	public struct FlashVector
	{
		//twips in one internal unit
		public static readonly double TwipsPerUnit = 20.0 / Unit.Pixel.K;

		public static readonly FlashVector Empty = new FlashVector( 0, 0 );

		private long x;
		private long y;

		public FlashVector( long x, long y )
		{
			this.x = x;
			this.y = y;
		}

		//converts internal units to the nearest whole twips
		public FlashVector( Vector vector )
			: this( (long)Math.Round( vector.X * TwipsPerUnit ), (long)Math.Round( vector.Y * TwipsPerUnit ) ) { }

		public long X
		{
			get
			{
				return x;
			}
		}

		public long Y
		{
			get
			{
				return y;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return x == 0 && y == 0;
			}
		}

		/// <summary>
		/// Distance in twips; the long differences go to double before squaring, so the squares
		/// cannot overflow a long.
		/// </summary>
		public double Distance( FlashVector point )
		{
			double dx = point.x - x;
			double dy = point.y - y;
			return Math.Sqrt( dx * dx + dy * dy );
		}

		public static FlashVector operator +( FlashVector a, FlashVector b )
		{
			return new FlashVector( a.x + b.x, a.y + b.y );
		}

		public static FlashVector operator -( FlashVector a, FlashVector b )
		{
			return new FlashVector( a.x - b.x, a.y - b.y );
		}

		public static FlashVector operator -( FlashVector a )
		{
			return new FlashVector( -a.x, -a.y );
		}

		public static bool operator ==( FlashVector a, FlashVector b )
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=( FlashVector a, FlashVector b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return obj is FlashVector && this == (FlashVector)obj;
		}

		public override int GetHashCode()
		{
			// Mixes in y with a factor of 31 so swapped coordinates differ: (1, 2) gives 1 ^ 62 =
			// 63 and (2, 1) gives 2 ^ 31 = 29.
			return x.GetHashCode() ^ ( y.GetHashCode() * 31 );
		}
	}
}
