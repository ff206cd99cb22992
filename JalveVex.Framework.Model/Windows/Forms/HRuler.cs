using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Model.Windows.Forms {
	/// <exclude/>
	[ToolboxItem(false)]
	[ExcludeDocumentation]
	public class HRuler : RulerBase {
		public HRuler() { 
		}

		/// <summary>
		/// The horizontal twin of VRuler: grey margins, control colour outside the page, the white
		/// printable area, then ticks and labels, left of the origin with negative labels.
		/// </summary>
		protected override void Draw(PaintEventArgs e) {
			using(Brush brush = new SolidBrush(SystemColors.Control)) {
				e.Graphics.FillRectangle(brush, ClientRectangle);
			}
			// The corner left of Indent stays the control's colour.
			e.Graphics.SetClip(new Rectangle(Indent, 0, Size.Width - Indent, Size.Height));
			using(Brush brush = new SolidBrush(Color.LightGray)) {
				e.Graphics.FillRectangle(brush, (float)ToScreen(ViewLocation), 0, (float)(ViewSize * ScreenDPI / Unit.Inch.K), Size.Height);
			}
			using(Brush brush = new SolidBrush(Color.White)) {
				e.Graphics.FillRectangle(brush, (float)ToScreen(ViewLocation + NearMargin), 0,
					(float)((ViewSize - NearMargin - FarMargin) * ScreenDPI / Unit.Inch.K), Size.Height);
			}
			using(Pen pen = new Pen(Color.Black)) {
				using(Font font = new Font(FontFamily.GenericSansSerif, 6)) {
					using(Brush brush = new SolidBrush(Color.Black)) {
						int step = GetStep();
						for(int sign = 1; sign >= -1; sign -= 2) {
							for(int n = 0; ; n++) {
								int dX = (int)ToScreen(ViewLocation + sign * n * step * MeasureUnits.K * Zoom.Scale);
								if(dX > Size.Width || sign < 0 && dX < Indent) {
									break;
								}
								if(dX < Indent) {
									continue;
								}
								e.Graphics.DrawLine(pen, dX, Size.Height - 2, dX, Size.Height - 12);
								e.Graphics.DrawString((sign * n * step).ToString(), font, brush, dX + 1, 0);
							}
						}
					}
				}
			}
		}
	}
}
