namespace JalveVex.Framework.Drawing.Design
{
	/// <summary>
	/// The unit that rulers and sizes are shown in.
	/// </summary>
	public interface IMeasureUnitService
	{
		Unit MeasureUnit
		{
			get;
			set;
		}
	}
}
