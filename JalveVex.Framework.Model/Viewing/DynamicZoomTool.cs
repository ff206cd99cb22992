/*
 * Zooms by vertical drag: after mouse down, each move changes the scale around the pointer in
 * proportion to the distance moved since the previous move.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Design;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Инструмент для динамического изменения масштаба.
	/// </summary>
	[ExcludeDocumentation]
	public class DynamicZoomTool : JalveVex.Framework.Model.Viewing.Tool
	{
		public const double ScaleFactor = 0.01;

        private double oldY = 0;

		public DynamicZoomTool(JalveVex.Framework.Model.Viewing.ViewManager manager) : base(manager)
		{
		}

		public override Cursor GetCursor()
		{
			return ViewCursors.DynamicZoom;
		}

        private bool mousePressed = false;

		#region Перехват мыши

		public override void MouseDown(MouseArguments args)
		{
			mousePressed = true;
            oldY = args.Y;
        }

		public override void MouseMove(MouseArguments args)
		{
            if (mousePressed)
            {
                // Dragging up zooms in. For example, scale 1 and a 20-pixel upward move give 1 ×
                // (1 + 20 × 0.01) = 1.2. The result is clamped between 0.1 and 100.
                Manager.View.ChangeZoom(new Vector(args.X, args.Y), Math.Min(100, Math.Max(0.1, (Manager.View.Zoom.Scale) * (1 + (oldY - args.Y) * ScaleFactor))));
                oldY = args.Y;
            }
		}

		public override void MouseUp(MouseArguments args)
		{
            mousePressed = false;
		}

		#endregion
    }
}
