/*
 * Pans the view by dragging: the press records the mouse position, each move while the button is
 * held pans by the distance since the previous position, and the release ends the drag and updates
 * the view.
 */
using System.Windows.Forms;

namespace JalveVex.Framework.Model.Viewing
{
	/// <exclude/>	
	[ExcludeDocumentation]
	public class PanTool: Tool
	{
		bool mousePressed = false;

		JalveVex.Framework.Drawing.Vector oldPosition;

		public PanTool(ViewManager manager):base(manager)
		{
		}

        public override Cursor GetCursor()
        {
            if (mousePressed)
            {
                return ViewCursors.PanPressed;
            }
            return ViewCursors.Pan;
        }


        public override void MouseDown(MouseArguments args)
        {
            mousePressed = true;
            oldPosition = new JalveVex.Framework.Drawing.Vector(args.X, args.Y);
        }

        /// <summary>
        /// While the button is held the view follows the mouse.
        /// </summary>
        public override void MouseMove(MouseArguments args)
        {
            if (mousePressed)
            {
                JalveVex.Framework.Drawing.Vector position = new JalveVex.Framework.Drawing.Vector(args.X, args.Y);
                // Only the step since the previous event is passed, so successive moves add up to
                // the whole drag.
                Manager.View.PanView(position - oldPosition);
                oldPosition = position;
            }
        }

        public override void MouseUp(MouseArguments args)
        {
            mousePressed = false;

            // The view is updated once more after the drag ends.
            Manager.UpdateView();
        }
	}
}
