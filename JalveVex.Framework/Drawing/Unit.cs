namespace JalveVex.Framework.Drawing
{
	/// <summary>
	/// A measure unit; K is the number of internal units (1/300 inch) in one unit.
	/// </summary>
	public class Unit
	{
		public static readonly Unit InternalUnit = new Unit("Internal unit", 1);
		public static readonly Unit Pixel = new Unit("Pixel", 300.0 / 96.0);
		public static readonly Unit Point = new Unit("Point", 300.0 / 72.0);
		public static readonly Unit Inch = new Unit("Inch", 300);
		public static readonly Unit Millimeter = new Unit("Millimeter", 300 / 25.4);

		private string name;
		private double k;

		public Unit(string name, double k)
		{
			this.name = name;
			this.k = k;
		}

		public double K
		{
			get
			{
				return k;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public override string ToString()
		{
			return name;
		}
	}
}
