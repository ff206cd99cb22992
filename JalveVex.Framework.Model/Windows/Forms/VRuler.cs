/*
 * Paints a vertical ruler strip: background bands for the view and its margins, then tick marks
 * with numeric labels. Every position is a ruler value (ViewLocation, ViewSize, NearMargin,
 * FarMargin) turned into a vertical pixel through ToScreen, so the fills and ticks line up under
 * one mapping.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Model.Windows.Forms {
	/// <exclude/>
	[ToolboxItem(false)]
	[ExcludeDocumentation]
	public class VRuler : RulerBase {
		public VRuler() { 
		}

		/// <summary>
		/// Fills are painted in layers: light gray margins, control color outside the view, white
		/// between the margins, and ticks last so they lie on top.
		/// </summary>
		protected override void Draw(PaintEventArgs e) {
			using(Brush brush = new SolidBrush(Color.LightGray)) {
				// Math.Max(..., 0) clamps each ruler value at zero, so a band that starts before
				// the ruler origin is drawn from the origin's pixel position.
				if(NearMargin > 0) {
					e.Graphics.FillRectangle(
						brush,
						0,
						(int)(ToScreen(Math.Max(ViewLocation, 0))),
						Size.Width,
						(int)(ToScreen(Math.Max(ViewLocation + NearMargin, 0)) - ToScreen(Math.Max(ViewLocation, 0)))
					);
				}
				if(FarMargin > 0) {
					e.Graphics.FillRectangle(
						brush,
						0,
						(int)(ToScreen(Math.Max(ViewLocation + ViewSize - FarMargin, 0))),
						Size.Width,
						(int)(ToScreen(Math.Max(ViewLocation + ViewSize, 0)) - ToScreen(Math.Max(ViewLocation + ViewSize - FarMargin, 0)))
					);
				}
			}
			using(Brush brush = new SolidBrush(SystemColors.Control)) {
				if(ToScreen(ViewLocation) > 0) {
					e.Graphics.FillRectangle(
						brush,
						0,
						0,
						Size.Width,
						(int)(ToScreen(Math.Max(ViewLocation, 0)))
					);
				}
				// Covers everything from the view's far edge down to the bottom of the ruler.
				e.Graphics.FillRectangle(
					brush,
					0,
					(int)(ToScreen(ViewLocation + ViewSize)),
					Size.Width, 
					(int)(
						Size.Height -
						ToScreen(ViewLocation + ViewSize)
					)
				); 
			}
			using(Brush brush = new SolidBrush(Color.White)) {
				e.Graphics.FillRectangle(
					brush,
					0,
					(int)(ToScreen(Math.Max(ViewLocation + NearMargin, 0))),
					Size.Width, 
					(int)(
						ToScreen(Math.Max(ViewLocation + ViewSize - FarMargin, 0)) - 
						ToScreen(Math.Max(ViewLocation + NearMargin, 0))
					)
				); 
			}
			using(Pen pen = new Pen(Color.Black)) {
				using(Font font = new Font(FontFamily.GenericSansSerif, 6)) {
					using(Brush brush = new SolidBrush(Color.Black)) {
						// Ticks are step * MeasureUnits.K * Zoom.Scale ruler units apart and
						// labelled by multiples of step; with a step of 10 the labels below
						// ViewLocation read 0, 10, 20 and those above read -10, -20.
						int step = GetStep();
						int currentOrdinate = 0;
						while(ToScreen((ViewLocation + currentOrdinate * step * MeasureUnits.K * Zoom.Scale)) < Size.Height) {
							int dY = (int)(ToScreen((ViewLocation + currentOrdinate * step * MeasureUnits.K * Zoom.Scale)));
							if(dY >= 0) { 
								e.Graphics.DrawLine(pen, Size.Width - 2, dY, Size.Width - 12, dY); 
								// dH is half the label height, so the text is centred on its tick;
								// a label whose top would fall above the control is skipped while
								// its tick is still drawn.
								float dH = e.Graphics.MeasureString((currentOrdinate * step).ToString(), font).Height / 2;
								if(dY - dH >= 0) {
									e.Graphics.DrawString((currentOrdinate * step).ToString(), font, brush, Location.X, dY - dH);
								}
							}
							currentOrdinate++;
						}
						currentOrdinate = 0;
						// The second pass walks upward from ViewLocation and stops once a tick
						// reaches pixel 0; ordinate 0 is drawn again here at the same spot.
						while(ToScreen((ViewLocation - currentOrdinate * step * MeasureUnits.K * Zoom.Scale)) > 0) {
							int dY = (int)(ToScreen((ViewLocation - currentOrdinate * step * MeasureUnits.K * Zoom.Scale)));
							if(dY >= 0) { 
								e.Graphics.DrawLine(pen, Size.Width - 2, dY, Size.Width - 12, dY); 
								float dH = e.Graphics.MeasureString((-currentOrdinate * step).ToString(), font).Height / 2;
								if(dY - dH >= 0) {
									e.Graphics.DrawString((-currentOrdinate * step).ToString(), font, brush, Location.X, dY - dH);
								}
							}
							currentOrdinate++;
						}
					}
				}
			}
		}
	}
}
