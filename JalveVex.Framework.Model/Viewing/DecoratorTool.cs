/*
 * Wraps another tool and passes mouse input, the cursor, painting, enabling and disabling straight
 * to it. Subclasses can override one handler, add their own behaviour and call base to keep the
 * wrapped tool working. Other Tool members are not forwarded.
 */
using System.Windows.Forms;

namespace JalveVex.Framework.Model.Viewing
{
	[ExcludeDocumentation]
	public class DecoratorTool : Tool
	{
		Tool underlayingTool;

		public DecoratorTool(ViewManager manager, Tool underlayingTool) : base(manager)
		{
			this.underlayingTool = underlayingTool;
		}

		public Tool UnderlayingTool
		{
			get
			{
				return underlayingTool;
			}
		}

		public override void MouseDown(MouseArguments args)
		{
			UnderlayingTool.MouseDown(args);
		}

		public override void MouseUp(MouseArguments args)
		{
			UnderlayingTool.MouseUp(args);
		}

		public override void MouseMove(MouseArguments args)
		{
			UnderlayingTool.MouseMove(args);
		}

		public override Cursor GetCursor()
		{
			return UnderlayingTool.GetCursor();
		}

		public override void Paint(PaintArguments args)
		{
			UnderlayingTool.Paint(args);
		}

		public override void Enable()
		{
			UnderlayingTool.Enable();
		}

		public override void Disable()
		{
			UnderlayingTool.Disable();
		}
	}
}
