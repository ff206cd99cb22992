using System;
using System.ComponentModel;
using System.Windows.Forms;

using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Viewing;

namespace JalveVex.Framework.Model.Windows.Forms {
	/// <summary>
	/// A ruler beside a view. ViewLocation, ViewSize and the margins are in internal units of the
	/// view area; ToScreen turns them into the ruler's pixels, past Indent.
	/// </summary>
	[ToolboxItem(false)]
	[ExcludeDocumentation]
	public class RulerBase : Control {
		private int updateLevel = 0;
		private Unit measureUnits = Unit.Millimeter;
		private Zoom zoom = new Zoom(1);
		private double viewLocation;
		private double viewSize;
		private double nearMargin;
		private double farMargin;
		private double screenDPI = 96;
		private int indent;

		public RulerBase() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		public void BeginUpdate() {
			updateLevel++;
		}

		public void EndUpdate() {
			if(--updateLevel == 0) {
				Invalidate();
			}
		}

		private void Changed() {
			if(updateLevel == 0) {
				Invalidate();
			}
		}

		[Browsable(false)]
		public Unit MeasureUnits {
			get {
				return measureUnits;
			}
			set {
				measureUnits = value;
				Changed();
			}
		}

		[Browsable(false)]
		public Zoom Zoom {
			get {
				return zoom;
			}
			set {
				zoom = value;
				Changed();
			}
		}

		public double ViewLocation {
			get {
				return viewLocation;
			}
			set {
				viewLocation = value;
				Changed();
			}
		}

		public double ViewSize {
			get {
				return viewSize;
			}
			set {
				viewSize = value;
				Changed();
			}
		}

		public double NearMargin {
			get {
				return nearMargin;
			}
			set {
				nearMargin = value;
				Changed();
			}
		}

		public double FarMargin {
			get {
				return farMargin;
			}
			set {
				farMargin = value;
				Changed();
			}
		}

		public double ScreenDPI {
			get {
				return screenDPI;
			}
			set {
				screenDPI = value;
				Changed();
			}
		}

		public int Indent {
			get {
				return indent;
			}
			set {
				indent = value;
				Changed();
			}
		}

		/// <summary>
		/// The ruler pixel of a place in internal units of the view area.
		/// </summary>
		public double ToScreen(double value) {
			return Indent + value * ScreenDPI / Unit.Inch.K;
		}

		/// <summary>
		/// The units between labelled ticks: the least of 1, 2, 5, 10, 20, 50 ... that puts them
		/// 40 pixels apart or more.
		/// </summary>
		public int GetStep() {
			double pixels = MeasureUnits.K * Zoom.Scale * ScreenDPI / Unit.Inch.K;
			int[] factors = { 1, 2, 5 };
			for(int step = 1; step < 100000000; step *= 10) {
				foreach(int f in factors) {
					if(step * f * pixels >= 40) {
						return step * f;
					}
				}
			}
			return 100000000;
		}

		protected virtual void Draw(PaintEventArgs e) {
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Draw(e);
		}
	}
}
