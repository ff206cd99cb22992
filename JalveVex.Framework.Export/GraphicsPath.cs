using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Collections;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Utilities;
using JalveVex.Framework.Text;

namespace JalveVex.Framework.Export
{
	/// <summary>
	/// Flash documents contains path with more control options
	/// Bezier curves defined with control and anchor points
	/// Arcs, pies are not supported
	/// So, this class transforms Framework uniform graphic path
	/// to plash strictly defined path, using curves approximation
	/// </summary>
	public struct FlashPath
	{
		/// <summary>
		/// Each Bezier curve is cut into four parameter slices before slicing recursively, so one
		/// curve gives at least four output records.
		/// </summary>
		private static readonly int segments = 4;
		/// <summary>
		/// Recursion depth limit for slicing; past it a slice falls back to a straight line to the
		/// slice end.
		/// </summary>
		private static readonly int maxRecurs = 10;
		private static readonly string msgGraphicsPath = "GraphicsPath structure unknown";

		private ArrayList data;

		public int PathLength
		{
			get
			{
				return this.data.Count;
			}
		}

		/// <summary>
		/// Counts output records: a Bezier control and anchor pair counts as one record, so the
		/// index skips the anchor.
		/// </summary>
		public int RecordsLength
		{
			get
			{
				int length = 0;
				for ( int i = 0; i < PathLength; ++i )
					if ( this.Get( i ).Type == FlashPointType.Bezier )
					{
						++i;
						++length;
					}
					else
					{
						++length;
					}
				return length;
			}
		}

		/// <summary>
		/// The path counts as closed when the relative vectors after the leading MOVETO points sum
		/// to exactly zero.
		/// </summary>
		public bool IsClose
		{
			get
			{
				int length = this.data.Count;

				//find the first present point in the path
				int start = 0;
				while ( ( start < length ) && ( Get( start ).Type == FlashPointType.MovePoint ) )
					++start;

				//initialize the vestor sum 
				FlashVector sum = FlashVector.Empty;

				//iterate the points accumulating vestor sum
				for ( int i = start; i < length; ++i )
				{
					if ( Get( i ).Type != FlashPointType.MovePoint )
						sum += Get( i ).Point;
				}
				//if he sum if empty vector, then the polyline is closed
                if ( sum.IsEmpty )
					return true;
				else
					return false;
			}
		}

		//init flash path with points array
		//these are uniform points from drawing session
		//points and types are in two arrays of equal length
		public FlashPath( Vector[] points, FlashPointType[] types )
		{
			if (( points == null ) || ( types == null ))
				throw new ArgumentNullException( "Argument provided is null" );

			int pointsLength = points.Length;
			if (( pointsLength != types.Length ) || ( pointsLength == 0 ))
				throw new ArgumentOutOfRangeException( "Both arrays must be of " +
					"the same length more than zero" );

			//get capacity for array of points
			this.data = new ArrayList( pointsLength );
			// Relative vectors are built from differences of neighbouring input points, so a
			// non-move point at index 0 keeps its absolute value.
			Vector vectorA = points[ 0 ];

			for ( int i = 0; i < pointsLength; ++i )
			{
				if ( types[ i ] == FlashPointType.MovePoint )
					this.data.Add(
						new FlashPathPoint( new FlashVector( points[ i ] ),
						FlashPointType.MovePoint ) );
				else
				{
					// Even after a MOVETO the difference is taken from the previous input point,
					// including the MOVETO itself.
					if ( i != 0 )
						vectorA = points[ i ] - points[ i - 1 ];

					this.data.Add( new FlashPathPoint( new FlashVector( vectorA ),
						types[ i ] ) );
				}
			}
			//check if the path is valid for the framework
			Validate();
		}

		//creates empty path
		public FlashPath( int capacity )
		{
			this.data = new ArrayList( capacity );
		}

		//init flash path with framework path
		//if path has non uniform items
		//it is approximated
		public FlashPath( GraphicsPath path )
		{
			//if path is null create an empty path
			if ( path == null )
			{
				this.data = new ArrayList( 0 );
				return;
			}

			//get path point count
			int pointCount = path.PointCount;

			//if empty, create empty path
			if ( pointCount == 0 )
			{
				this.data = new ArrayList( 0 );
				return;
			}

			//create path with capacity equal to pointCount
			//there will be no more points in the path
			this.data = new ArrayList( pointCount );

			//get all the path points
			PointF[] points = path.PathPoints;

			//take the path points types
			byte[] types = path.PathTypes;

			//PointF structures are struct-copied, and default initalized.
			PointF previous = new PointF( );

			//Perforamnce critical indexes. If it less than zero then starting a new path
			//Othervise specifies the first point of new subpath
			int last = -1;

			//the cycle is used to iterate the points
			for ( int i = 0; i < pointCount; ++i )
			{
				// The low three bits hold the point type; the higher bits carry flags such as
				// CloseSubpath, tested below.
				switch ( types[ i ] % 8 )
				{
					//if this is M - move point
					case ( (byte)PathPointType.Start ):
						//Add the new MOVETO point
						this.Add( new FlashPathPoint(
							new FlashVector( (Vector)points[ i ] ),
							FlashPointType.MovePoint ) );
						//the new figure starts here
						last = i - 1;
						break;

					//if this is L - line point
					case ( (byte)PathPointType.Line ):
						//Add new LINETO point
						//with previous point as origin
						this.Add( new FlashPathPoint(
							new FlashVector( (Vector)points[ i ] ) - new FlashVector( (Vector)previous ),
							FlashPointType.LinePoint ) );
						break;

					//if this is three point type
					case ( (byte)PathPointType.Bezier ):
						//load the bezier control point
						FlashVector control1 = new FlashVector( (Vector)points[ i ] ) - new FlashVector( (Vector)previous );
						// A GDI+ cubic takes three consecutive points; running past the end of the
						// array throws IndexOutOfRangeException instead of the ArgumentException.
						++i;

						//if this was the only bezier control point, then error in frw path
						if ( types[ i ] % 8 != (byte)PathPointType.Bezier )
							throw new ArgumentException( msgGraphicsPath );

						//load the second bezier control point
						FlashVector control2 = new FlashVector( (Vector)points[ i ] ) - new FlashVector( (Vector)previous );
						++i;

						//if there was only two points, then error in framework path
						if ( types[ i ] % 8 != (byte)PathPointType.Bezier )
							throw new ArgumentException( msgGraphicsPath );

						//load the anchor point
						FlashVector anchor = new FlashVector( (Vector)points[ i ] ) - new FlashVector( (Vector)previous );

						//if there was no previous point
						//or two points are identical
						//then create line segment
						if ( ( control1 == FlashVector.Empty ) || ( control2 == anchor ) )
							this.Add( new FlashPathPoint( anchor, FlashPointType.LinePoint ) );
						else
							//this is a real curve - add curve approximation points
							//instead of curve we will include several lines
							this.Add( ApproxCubicBezier( control1, control2, anchor ) );
						break;

					//if the type is unknown, then will be thrown an exception
				default:
					// Any other low-bit type code stops the conversion.
					throw new NotImplementedException();
				}

				//take next previous point
				previous = points[ i ];

				//checks whether the close subpath flag is set
				if ( ( types[ i ] & ( (byte)PathPointType.CloseSubpath ) )
					== ( (byte)PathPointType.CloseSubpath ) )
				{
					//figure if really closed add new lineto 
					this.Add( new FlashPathPoint( new FlashVector( (Vector)points[ last + 1 ] )
						- new FlashVector( (Vector)previous ), FlashPointType.LinePoint ) );

					//initialize last point for iteration
					last = i;
				}
			}
			// Validate may append a closing line when the whole path sums to nearly zero.
			this.Validate();
		}

		public FlashPathPoint Get( int index )
		{
			return (FlashPathPoint)this.data[ index ];
		}

		public void Set( int index, FlashPathPoint insert )
		{
			this.data[ index ] = insert;
		}

		//private functions
		
		//check if the path is valid for the framework
		private void Validate()
		{
			//the fist point in path sets the initial position
			if ( this.Get( 0 ).Type != FlashPointType.MovePoint )
				throw new ArgumentException( "First point must be MOVETO point" );

			// A Bezier record must be followed by its anchor, also typed Bezier; the pair is
			// skipped as one record.
			for ( int i = 0; i < PathLength; ++i )
			{
				//if the type is a bezier control point
				if ( this.Get( i ).Type == FlashPointType.Bezier )
				{
					//move to the next point
					++i;

					//the path must contain anchor point, so the next item
					//must be valid array index, otherwise path is not valid
					if (( i == PathLength ) || ( this.Get( i ).Type != FlashPointType.Bezier ))
						throw new ArgumentException( "Bezier curve must be defined " +
							"by two consequent points - control & anchor" );
				}
			}

			//if the path is nearly closed (the total sum of all points is small)
			//add a line closing it

			//find the first present point in the path
			int start = 0;

			//while first point is not valid, take next
			while ( ( start < PathLength ) && ( Get( start ).Type == FlashPointType.MovePoint ) )
				++start;
			
			//initialize vestor sum
			FlashVector sum = FlashVector.Empty;
            
			//iterate all points in the path accumulating sum
			int j = start;
			// j ends at PathLength, so any closing line goes at the very end of the path.
			for ( ; j < PathLength; ++j )
			{
				if ( Get( j ).Type != FlashPointType.MovePoint )
					sum += Get( j ).Point;
			}

			//Flash Player can't close figures automatically
			//therefore the closing line is added
			if ( (( Math.Abs( sum.X ) + Math.Abs( sum.Y ) ) < 10 ) )
				this.data.Insert( j, new FlashPathPoint( 
					- sum, FlashPointType.LinePoint ) );
		}

		//Joins two absolute paths
		private void Add( FlashPath plus )
		{
			int length = plus.PathLength;
			for ( int i = 0; i < length; ++i )
				this.Add( plus.Get( i ) );
		}

		//adds one copied element to the end of the list
		private void Add( FlashPathPoint plus )
		{
			this.data.Add( plus );
		}

		//approx cibic bezier with 4 segments
		private FlashPath ApproxCubicBezier( FlashVector control1, FlashVector control2, FlashVector anchor )
		{
			// Same degenerate cases the caller turns into a single line; here they are refused.
			if (( control2 == anchor ) || ( control1 == FlashVector.Empty ))
				throw new ArgumentException( "Wrong control point - identical to anchor" );

			// Each slice yields one or two records, so 2 * 4 is the starting capacity; recursion
			// can exceed it.
			FlashPath output = new FlashPath( 2 * FlashPath.segments );

			// Step of 0.25, so the slices cover t in [0, 0.25], [0.25, 0.5], [0.5, 0.75] and
			// [0.75, 1].
			double t = 1.0 / FlashPath.segments;
			PointTangent Tu1, Tu2;

			// The tangent at t = 0 runs from the origin toward control1, which is why control1
			// must not be empty.
			Tu1 = new PointTangent( FlashVector.Empty, control1 );
			for ( int i = 0; i < FlashPath.segments; ++i )
			{
				Tu2 = FlashPath.GetCubicTangent( control1, control2, anchor, ( i + 1 ) * t );

				// Slice points are absolute, relative to the curve start, and are made relative
				// below.
				output.Add( SliceCubicBezierSegment( control1, control2, anchor,
					i * t, ( i + 1 ) * t, Tu1, Tu2, 0 ) );

				Tu1 = Tu2;
			}

			//calculate subpath length
			int subpath = output.PathLength;

			//recreate path with control1 as null base point
			FlashPath input = new FlashPath( subpath );
			// Each point becomes relative to the previous one; for a Bezier pair this chains
			// anchor to control, as Flash expects.
			FlashVector vector = FlashVector.Empty;
			for ( int i = 0; i < subpath; ++i )
			{
				input.Add( new FlashPathPoint( 
					output.Get( i ).Point - vector, output.Get( i ).Type ) );
				vector = output.Get( i ).Point;
			}

			return input;
		}

		/// <summary>
		/// Returns one line record, or a control/anchor pair placed where the end tangents cross,
		/// splitting at the midpoint when they don't meet near the ends.
		/// </summary>
		private FlashPath SliceCubicBezierSegment( FlashVector control1, FlashVector control2,
			FlashVector anchor, double u1, double u2, PointTangent Tu1, PointTangent Tu2, int recurs )
		{
			//each slice returns 1 - 2 point bezier or one - linepoint 
			FlashPath output = new FlashPath( 2 );

			//we'll better stop when the area become too small
			//the end of recursion
			if ( recurs > FlashPath.maxRecurs )
			{
				output.Add( new FlashPathPoint( Tu2.Point, FlashPointType.LinePoint ) );
				return output;
			}

			// Parallel tangents return Empty here; HasCross sends that case to subdivision.
			FlashVector cross = Tu1.GetCross( Tu2 );
			double length = Tu1.Point.Distance( Tu2.Point );

			//if no cross at all, subdivide the segment
			if ( !Tu1.HasCross( Tu2 ) ||
				( Tu1.Point.Distance( cross ) > length ) || ( Tu2.Point.Distance( cross ) > length ) )
			{
				double middle = ( u1 + u2 ) / 2.0;

				PointTangent Tm = FlashPath.GetCubicTangent( control1, control2, anchor, middle );

				output.Add( this.SliceCubicBezierSegment( control1, control2,
					anchor, u1, middle, Tu1, Tm, recurs + 1 ) );

				output.Add( this.SliceCubicBezierSegment( control1, control2, anchor, middle, u2,
					Tm, Tu2, recurs + 1 ) );
				return output;
			}

			//if the cross is placed on other points
			//or at least there is no reason to reduce the segment
			if ( ( cross == FlashVector.Empty ) || ( cross == Tu2.Point ) ||
				( Tu2.Point == FlashVector.Empty ) )
			{
				output.Add( new FlashPathPoint( Tu2.Point, FlashPointType.LinePoint ) );
				return output;
			}

			//if nothing else made it, then add curve
			output.Add( new FlashPathPoint( cross, FlashPointType.Bezier ) );
			output.Add( new FlashPathPoint( Tu2.Point, FlashPointType.Bezier ) );
			return output;		
		}

		private static PointTangent GetCubicTangent( FlashVector control1, FlashVector control2,
			FlashVector anchor, double t )
		{
			// Truncating to long drops sub-unit precision; point and derivative are relative to
			// the curve start.
			FlashVector point = new FlashVector( (long)FlashPath.GetCubicPoint( control1.X, control2.X, anchor.X, t ),
				(long)FlashPath.GetCubicPoint( control1.Y, control2.Y, anchor.Y, t ) );

			double derivativeX = FlashPath.GetCubicDerivative( control1.X, control2.X, anchor.X, t );
			double derivativeY = FlashPath.GetCubicDerivative( control1.Y, control2.Y, anchor.Y, t );

			return new PointTangent( point, derivativeX, derivativeY );
		}

		/// <summary>
		/// Power form of a cubic Bezier whose start point is the origin; for example c1 = 1, c2 =
		/// 2, anchor = 3 at t = 0.5 gives 1.5.
		/// </summary>
		private static double GetCubicPoint( double c1, double c2, double anchor, double t )
		{
			double a = 3.0 * c1;
			double b = 3.0 * (c2 - c1) - a;
			double c = anchor - b - a;

			return c * t * t * t + b * t * t + a * t;
		}

		/// <summary>
		/// Derivative of the same polynomial; its X/Y ratio gives the tangent slope.
		/// </summary>
		private static double GetCubicDerivative( double c1, double c2, double anchor, double t )
		{
			double a = 3.0 * c1;
			double b = 3.0 * (c2 - c1) - a;
			double c = anchor - b - a;

			return 3.0 * c * t * t + 2.0 * b * t + a;
		}
	}

	//emoduli structure, not required to be public
	internal struct PointTangent
	{
		private FlashVector point;
		private double a;
		private double b;
		private double c;
		//a vertical tangent is the line x = c
		private bool vertical;

		//init structure with explicit function and point
		public PointTangent( FlashVector point, FlashVector toPoint )
		{
			//the first point
			this.point = point;
			this.a = 0;
			this.b = 0;
			this.c = 0;
			this.vertical = point.X == toPoint.X;

			//detect arithmetic discontinuity
			if ( vertical )
			{
				//exception is thrown in case of infinite derivity
				if ( point.Y == toPoint.Y )
					throw new ArgumentException (
						"Impossible to construct using two identical points" );
				else
					//perpendicular derivative
					this.c = point.X;
			}
			else
			{
				//normal explicit equasion
				a = ( point.Y - toPoint.Y ) / ( point.X - toPoint.X );
				b = point.Y - a * point.X;
			}
		}

		//init structure with implicit function and point
		public PointTangent( FlashVector point, double derivativeX, double derivativeY )
		{
			this.point = point;
			this.a = 0;
			this.b = 0;
			this.c = 0;
			// A zero X derivative means a vertical tangent.
			this.vertical = derivativeX == 0;

			if ( !vertical )
			{
				a = derivativeY / derivativeX;
				b = point.Y - a * point.X;
			}
			else
				c = point.X;
		}

		//read only point in this
		public FlashVector Point
		{
			get
			{
				return this.point;
			}
		}

		//returns whether a point is a cross
		public bool HasCross( PointTangent cross )
		{
			// Equal slopes mean parallel lines, and two vertical lines never cross.
			if ( !vertical && !cross.vertical && ( a == cross.a ) )
				return false;
			if ( vertical && cross.vertical )
				return false;
			else
				return true;
		}

		//get the cross of two tangents
		public FlashVector GetCross( PointTangent cross )
		{
			//detect infinity tangents without arithmetic discontinuity
			//otherwise devision by zero
			if ( !vertical && !cross.vertical )
			{
				//if are parallel
				if ( a == cross.a )
					return FlashVector.Empty;

				//create a cross with less significant digits
				double x = ( cross.b - b ) / ( a - cross.a );
				// Truncated to whole units, matching the integer Flash coordinates.
				return new FlashVector( (long)x, (long)( a * x + b ) );
			}
			else
			{
				//if this is infinite and cross is weird
				if ( vertical )
				{
					//return if tangents aren't cross
					if ( cross.vertical )
						return FlashVector.Empty;

					//otherwise return cross like
					return new FlashVector( (long)c, (long)( cross.a * c + cross.b ) );
				}

				//if the tangent is weird and the cross is normal
				return new FlashVector( (long)cross.c, (long)( a * cross.c + b ) );
			}
		}
	}
}
