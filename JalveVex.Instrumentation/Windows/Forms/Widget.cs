/*
 * Hosts an Instrument in a Windows Forms control. It keeps the instrument's Size equal to the
 * client area converted from screen pixels into model units, paints the instrument through a GDI+
 * graphic stream, and passes left-button presses, moves and releases on in the same units. Setting
 * Instrument moves the slider ValueChanged handlers from the old instrument to the new one. Those
 * value changes and mouse moves go through RequestRepaint, which allows at most one repaint per
 * InvalidateInterval using the time of the last OnPaint and a one-shot timer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Licensing;
using JalveVex.Framework.Model;
using JalveVex.Framework.Serialization;
using JalveVex.Instrumentation.Model;

namespace JalveVex.Instrumentation.Windows.Forms
{
	/// <summary>
	/// Shows an instrument that fills the control (its Size follows the client size) and hands
	/// it the mouse. Slider value changes repaint it, no oftener than InvalidateInterval.
	/// </summary>
	[LicenseProvider(typeof(JalveVexLicenseProvider))]
	public class Widget : Control
	{
		private Instrument instrument;
		private JalveVexLicense license;
		private int invalidateInterval;
		private DateTime lastPaint = DateTime.MinValue;
		private Timer timer = new Timer();

		public Widget()
		{
			// LicenseManager.Validate throws when the provider grants no license, so construction
			// fails in that case.
			license = (JalveVexLicense)LicenseManager.Validate(typeof(Widget), this);
			// Double buffering plus ResizeRedraw: the whole control is repainted on every resize,
			// without flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
			timer.Tick += new EventHandler(timer_Tick);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Instrument Instrument
		{
			get
			{
				return instrument;
			}
			set
			{
				// Handlers leave the old instrument's sliders first, so those sliders stop
				// requesting repaints here.
				if (instrument != null)
					foreach (SliderBase slider in instrument.GetSliders())
						slider.ValueChanged -= new PropertyEventHandler(slider_ValueChanged);
				instrument = value;
				if (instrument != null)
				{
					// Size the new instrument to the control before it is painted for the first
					// time.
					UpdateInstrumentSize();
					foreach (SliderBase slider in instrument.GetSliders())
						slider.ValueChanged += new PropertyEventHandler(slider_ValueChanged);
				}
				// Subclasses react here after the handlers are attached; IndicatorWidget uses it
				// to look up its slider.
				OnInstrumentChanged();
				Invalidate();
			}
		}

		/// <summary>
		/// The instrument as XSerializationManager text, "" for none.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		public string InstrumentationStream
		{
			get
			{
				// With no instrument the text is "", and setting "" or null sets no instrument.
				if (instrument == null)
					return string.Empty;
				StringWriter writer = new StringWriter();
				XSerializationManager.Write(instrument, writer);
				return writer.ToString();
			}
			set
			{
				// Assigning through the Instrument property means a deserialized instrument gets
				// its handlers and size just like one set directly.
				Instrument = string.IsNullOrEmpty(value) ? null : (Instrument)XSerializationManager.Read(new StringReader(value));
			}
		}

		[DefaultValue("")]
		public string StringRegKey
		{
			get
			{
				// Reads "" while there is no license or while the license is a trial.
				if (license == null || license.IsTrial)
					return String.Empty;
				return license.RegKey;
			}
			set
			{
				string displayRegKey = String.Empty;
				// A null or empty key is passed on as "" without decoding.
				if ((value != null) && (value.Length > 0))
					displayRegKey = LicensingUtilities.DecodeLicenseKey(value);
				license = LicensingUtilities.CheckRegKey(license, displayRegKey);
			}
		}

		/// <summary>
		/// The least number of milliseconds between repaints for value changes; 0 repaints at once.
		/// </summary>
		[DefaultValue(0)]
		public int InvalidateInterval
		{
			get
			{
				return invalidateInterval;
			}
			set
			{
				invalidateInterval = value;
			}
		}

		protected virtual void OnInstrumentChanged()
		{
		}

		private void UpdateInstrumentSize()
		{
			// Pixels divided by the screen DPI give inches, and multiplying by Unit.Inch.K gives
			// model units. ToInternal uses the same factor.
			instrument.Size = new Vector(ClientSize.Width, ClientSize.Height) * (Unit.Inch.K / JalveVex.Framework.Model.Viewing.ViewManager.ScreenDPI);
		}

		/// <summary>
		/// Repaints now, or when InvalidateInterval has passed since the last paint.
		/// </summary>
		private void RequestRepaint()
		{
			// Example: with InvalidateInterval 50 and the last paint 20 ms ago, wait is 30, so the
			// timer starts with a 30 ms interval. Requests that arrive while the timer runs are
			// absorbed. With an interval of 0 the repaint happens at once.
			double wait = invalidateInterval - (DateTime.Now - lastPaint).TotalMilliseconds;
			if (wait <= 0)
				Invalidate();
			else if (!timer.Enabled)
			{
				// Casting a wait such as 0.4 gives 0, and Timer.Interval must be positive, hence
				// the floor of 1.
				timer.Interval = Math.Max(1, (int)wait);
				timer.Start();
			}
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			// The timer is one-shot: stopping it lets the next request start it again.
			timer.Stop();
			Invalidate();
		}

		private void slider_ValueChanged(object sender, PropertyEventArgs args)
		{
			RequestRepaint();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (instrument != null)
				UpdateInstrumentSize();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The time is recorded before the null check, so even a paint with no instrument
			// counts toward the interval.
			lastPaint = DateTime.Now;
			if (instrument == null)
				return;
			GraphicStream stream = new GDIPlusStream(e.Graphics);
			stream.SetSmoothMode(true);
			instrument.Paint(stream);
		}

		private Vector ToInternal(MouseEventArgs e)
		{
			// Mouse points use the same pixel-to-model scale as UpdateInstrumentSize, so they
			// match the instrument's coordinates.
			return new Vector(e.X, e.Y) * (Unit.Inch.K / JalveVex.Framework.Model.Viewing.ViewManager.ScreenDPI);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (instrument != null && e.Button == MouseButtons.Left)
			{
				instrument.MouseDown(ToInternal(e));
				// Presses and releases repaint at once, while moves go through RequestRepaint, so
				// drags follow InvalidateInterval.
				Invalidate();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (instrument != null)
			{
				instrument.MouseMove(ToInternal(e));
				RequestRepaint();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (instrument != null)
			{
				instrument.MouseUp(ToInternal(e));
				Invalidate();
			}
		}
	}
}
