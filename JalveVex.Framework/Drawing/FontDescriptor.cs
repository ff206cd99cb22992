using System.ComponentModel;
using System.Drawing;

namespace JalveVex.Framework.Drawing
{
	/// <summary>
	/// A font by its family name and size in points.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class FontDescriptor
	{
		private string family = "Arial";
		private float size = 8;

		public FontDescriptor()
		{
		}

		public FontDescriptor(string family, float size)
		{
			this.family = family;
			this.size = size;
		}

		public string Family
		{
			get
			{
				return family;
			}
			set
			{
				family = value;
			}
		}

		public float Size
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

		public Font CreateFont()
		{
			return new Font(family, size);
		}

		public override string ToString()
		{
			return family + ", " + size;
		}
	}

	/// <summary>
	/// How a text along a line is turned: Horizontal stays level, Align follows the line.
	/// </summary>
	public enum TextRotationMode
	{
		Horizontal,
		Align
	}
}
