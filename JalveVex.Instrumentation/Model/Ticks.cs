using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Model
{
	/// <summary>
	/// Where the shorter sub ticks lie within the ticks' length: at the end nearer the guide
	/// (Internal), the farther end (External), or the middle.
	/// </summary>
	public enum SubTicksPosition
	{
		Internal,
		External,
		Center
	}

	/// <summary>
	/// A tick of Length at each division of the scale, Distance across the guide, and
	/// SubDivisions sub ticks of SubLength in each division.
	/// </summary>
	public class Ticks : Element
	{
		private double distance;
		private double length;
		private double subLength;
		private int subDivisions = 5;
		private SubTicksPosition subTicksPosition = SubTicksPosition.Internal;

		public double Distance
		{
			get
			{
				return distance;
			}
			set
			{
				distance = value;
			}
		}

		public double Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}

		public double SubLength
		{
			get
			{
				return subLength;
			}
			set
			{
				subLength = value;
			}
		}

		public int SubDivisions
		{
			get
			{
				return subDivisions;
			}
			set
			{
				subDivisions = value;
			}
		}

		public SubTicksPosition SubTicksPosition
		{
			get
			{
				return subTicksPosition;
			}
			set
			{
				subTicksPosition = value;
			}
		}

		public override void Paint(GraphicStream stream)
		{
			Scale scale = FindAncestor<Scale>();
			Stroke stroke = GetStroke();
			if (scale == null || stroke == null || scale.Divisions <= 0)
				return;
			int count = scale.Divisions * System.Math.Max(1, subDivisions);
			// the end of the ticks nearer the guide
			double near = System.Math.Abs(distance) < System.Math.Abs(distance + length) ? distance : distance + length;
			double far = near == distance ? distance + length : distance;
			double sign = far > near ? 1 : -1;
			for (int i = 0; i <= count; i++)
			{
				double value = scale.Minimum + (scale.Maximum - scale.Minimum) * i / count;
				double from = distance, to = distance + length;
				if (i % System.Math.Max(1, subDivisions) != 0)
				{
					from = subTicksPosition == SubTicksPosition.Internal ? near :
						subTicksPosition == SubTicksPosition.External ? far - sign * subLength : (near + far - sign * subLength) / 2;
					to = from + sign * subLength;
				}
				stream.DrawLine(stroke, new Vector[] { scale.GetPoint(value, from), scale.GetPoint(value, to) });
			}
		}
	}
}
