using System.Windows.Forms;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Windows.Forms;

namespace JalveVex.Framework.Model.Design
{
	/// <summary>
	/// An element of a designed document.
	/// </summary>
	public interface IElement : JalveVex.Framework.IElement
	{
	}

	public interface ITooltipService
	{
		void ShowTooltip(string text);
	}

	public interface IInplaceEditService
	{
		void Edit(JalveVex.Framework.IElement element);
	}

	/// <summary>
	/// Paints a grid over the bounds; dpiRatio is document DPI to screen DPI.
	/// </summary>
	public interface IGridService
	{
		void Paint(GraphicStream stream, VectorRectangle bounds, double dpiRatio, double scale);
	}

	/// <summary>
	/// Edits an element in place: CreateControl makes the editing control over the element, and
	/// EndEdit takes its value back when the editor closes.
	/// </summary>
	public abstract class InplaceEditor
	{
		public abstract Control CreateControl(JalveVex.Framework.IElement element, ViewFrame frame);
		public abstract void EndEdit(JalveVex.Framework.IElement element, Control control);
	}
}
