namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Factor keeps the scale as it is set; PageWidth and WholePage make the view fit it.
	/// </summary>
	public enum ZoomMode
	{
		Factor,
		PageWidth,
		WholePage
	}

	/// <summary>
	/// The scale of a view (1 is 100 %) and how it is chosen.
	/// </summary>
	public struct Zoom
	{
		private ZoomMode mode;
		private double scale;

		public Zoom(double scale) : this(ZoomMode.Factor, scale)
		{
		}

		public Zoom(ZoomMode mode, double scale)
		{
			this.mode = mode;
			this.scale = scale;
		}

		public ZoomMode Mode
		{
			get
			{
				return mode;
			}
		}

		public double Scale
		{
			get
			{
				return scale;
			}
		}
	}
}
