using System;
using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Model
{
	/// <summary>
	/// The line from StartPoint to EndPoint that its scales run along.
	/// </summary>
	public class Guide : Composite
	{
		private Vector startPoint;
		private Vector endPoint;

		public Vector StartPoint
		{
			get
			{
				return startPoint;
			}
			set
			{
				startPoint = value;
			}
		}

		public Vector EndPoint
		{
			get
			{
				return endPoint;
			}
			set
			{
				endPoint = value;
			}
		}

		/// <summary>
		/// The point at the fraction of the way from start to end, moved offset across the line
		/// (negative offsets to the left of its direction).
		/// </summary>
		public Vector GetPoint(double fraction, double offset)
		{
			Vector d = endPoint - startPoint;
			double length = Math.Sqrt(d.X * d.X + d.Y * d.Y);
			Vector normal = length == 0 ? Vector.Empty : new Vector(-d.Y, d.X) / length;
			return startPoint + d * fraction + normal * offset;
		}

		/// <summary>
		/// The fraction of the way from start to end of the point's projection on the line.
		/// </summary>
		public double GetFraction(Vector point)
		{
			Vector d = endPoint - startPoint;
			Vector p = point - startPoint;
			double square = d.X * d.X + d.Y * d.Y;
			return square == 0 ? 0 : (p.X * d.X + p.Y * d.Y) / square;
		}

		/// <summary>
		/// The direction of the line in degrees.
		/// </summary>
		public double Angle
		{
			get
			{
				return Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X) * 180 / Math.PI;
			}
		}

		public override void Paint(GraphicStream stream)
		{
			Stroke stroke = GetStroke();
			if (stroke != null)
				stream.DrawLine(stroke, new Vector[] { startPoint, endPoint });
			base.Paint(stream);
		}
	}
}
