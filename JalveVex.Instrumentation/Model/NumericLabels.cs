using System.Drawing;
using System.Globalization;
using JalveVex.Framework.Drawing;

namespace JalveVex.Instrumentation.Model
{
	/// <summary>
	/// The values of the scale's divisions, Distance across the guide, level or along it.
	/// </summary>
	public class NumericLabels : Element
	{
		private double distance;
		private FontDescriptor font = new FontDescriptor("Microsoft Sans Serif", 8);
		private TextRotationMode textRotationMode = TextRotationMode.Horizontal;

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

		public FontDescriptor Font
		{
			get
			{
				return font;
			}
			set
			{
				font = value;
			}
		}

		public TextRotationMode TextRotationMode
		{
			get
			{
				return textRotationMode;
			}
			set
			{
				textRotationMode = value;
			}
		}

		public override void Paint(GraphicStream stream)
		{
			Scale scale = FindAncestor<Scale>();
			Guide guide = FindAncestor<Guide>();
			if (scale == null || guide == null || scale.Divisions <= 0)
				return;
			Fill fill = GetFill();
			double angle = textRotationMode == TextRotationMode.Align ? guide.Angle : 0;
			using (Font f = font.CreateFont())
			{
				for (int i = 0; i <= scale.Divisions; i++)
				{
					double value = scale.Minimum + (scale.Maximum - scale.Minimum) * i / scale.Divisions;
					stream.DrawText(value.ToString("0.##", CultureInfo.InvariantCulture), f, fill == null ? new SolidFill(Color.Black) : fill,
						scale.GetPoint(value, distance), angle);
				}
			}
		}
	}
}
