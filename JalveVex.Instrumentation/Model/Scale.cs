using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Model
{
	/// <summary>
	/// A range of values laid along a guide.
	/// </summary>
	public interface IScale
	{
		double Minimum
		{
			get;
		}

		double Maximum
		{
			get;
		}

		/// <summary>
		/// The point of the value on the guide, moved offset across it.
		/// </summary>
		Vector GetPoint(double value, double offset);
	}

	/// <summary>
	/// The range Minimum..Maximum along the guide it lies in, in Divisions equal parts that
	/// ticks and labels mark.
	/// </summary>
	public class Scale : Composite, IScale
	{
		private double minimum = 0;
		private double maximum = 100;
		private int divisions = 10;

		public double Minimum
		{
			get
			{
				return minimum;
			}
			set
			{
				minimum = value;
			}
		}

		public double Maximum
		{
			get
			{
				return maximum;
			}
			set
			{
				maximum = value;
			}
		}

		public int Divisions
		{
			get
			{
				return divisions;
			}
			set
			{
				divisions = value;
			}
		}

		public Vector GetPoint(double value, double offset)
		{
			Guide guide = FindAncestor<Guide>();
			if (guide == null || maximum == minimum)
				return Vector.Empty;
			return guide.GetPoint((value - minimum) / (maximum - minimum), offset);
		}
	}
}
