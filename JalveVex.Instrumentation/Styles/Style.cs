using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Styles
{
	/// <summary>
	/// A named fill and stroke that elements draw with; either may be null.
	/// </summary>
	public class Style
	{
		private string name = "";
		private Fill fill;
		private Stroke stroke;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public Fill Fill
		{
			get
			{
				return fill;
			}
			set
			{
				fill = value;
			}
		}

		public Stroke Stroke
		{
			get
			{
				return stroke;
			}
			set
			{
				stroke = value;
			}
		}

		public override string ToString()
		{
			return name;
		}
	}
}
