/*
 * Tool with no manager whose wheel and key handlers do nothing; all other input goes to Tool's own
 * handlers.
 */
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Design;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Никак не реагирует на действия. 
	/// </summary>
	[ExcludeDocumentation]
	public class DisabledTool : Tool
	{
		public DisabledTool() : base(null)
		{
		}

		public override void MouseWheel(MouseArguments args)
		{
		}
		public override void KeyDown(KeyboardArguments args){}
	}
}
