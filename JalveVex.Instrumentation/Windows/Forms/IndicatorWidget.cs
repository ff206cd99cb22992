/*
 * Binds a Widget to one slider of its instrument, found by name, and passes on that slider's
 * range, its value and its ValueChanged event. HookSlider looks the slider up again whenever the
 * name or the instrument changes. It moves the event handler from the old slider to the new one.
 */
using System.ComponentModel;
using JalveVex.Framework.Model;
using JalveVex.Instrumentation.Model;

namespace JalveVex.Instrumentation.Windows.Forms
{
	/// <summary>
	/// A widget around one slider of its instrument, the one SliderName names: its range and
	/// value, and ValueChanged when the value changes by the mouse or by code.
	/// </summary>
	public class IndicatorWidget : Widget
	{
		private string sliderName = "";
		private Slider mainSlider;

		public event PropertyEventHandler ValueChanged;

		[DefaultValue("")]
		public string SliderName
		{
			get
			{
				return sliderName;
			}
			set
			{
				// A null name is stored as "", which HookSlider treats as no slider.
				sliderName = value == null ? "" : value;
				HookSlider();
			}
		}

		[Browsable(false)]
		public Slider MainSlider
		{
			get
			{
				return mainSlider;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double Minimum
		{
			// Minimum, Maximum and Value all read through mainSlider, so they need a matched
			// slider first.
			get
			{
				return mainSlider.Scale.Minimum;
			}
			// The cast to the model's Scale gives access to the settable Minimum. The widget then
			// repaints to show the new range.
			set
			{
				((Scale)mainSlider.Scale).Minimum = value;
				Invalidate();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double Maximum
		{
			get
			{
				return mainSlider.Scale.Maximum;
			}
			set
			{
				((Scale)mainSlider.Scale).Maximum = value;
				Invalidate();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double Value
		{
			get
			{
				return mainSlider.Value;
			}
			set
			{
				mainSlider.Value = value;
			}
		}

		protected override void OnInstrumentChanged()
		{
			base.OnInstrumentChanged();
			HookSlider();
		}

		private void HookSlider()
		{
			// Detach from the old slider first, so that after a rename or a new instrument it no
			// longer raises this widget's ValueChanged.
			if (mainSlider != null)
				mainSlider.ValueChanged -= new PropertyEventHandler(mainSlider_ValueChanged);
			// A named element that is not a Slider leaves mainSlider null, the same as no match at
			// all.
			mainSlider = Instrument == null || sliderName == "" ? null : Instrument.GetByName(sliderName) as Slider;
			if (mainSlider != null)
				mainSlider.ValueChanged += new PropertyEventHandler(mainSlider_ValueChanged);
		}

		private void mainSlider_ValueChanged(object sender, PropertyEventArgs args)
		{
			if (ValueChanged != null)
				ValueChanged(this, args);
		}
	}
}
