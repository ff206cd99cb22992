using System.Web.UI.Design;

namespace JalveVex.Instrumentation.Web.Design
{
    /// <summary>
    /// Shows a WidgetProducer on a design surface as a placeholder naming its instrument.
    /// </summary>
    public class WidgetProducerDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            WidgetProducer producer = (WidgetProducer)Component;
            return CreatePlaceHolderDesignTimeHtml("Instrument: " + producer.Instrument.Name);
        }
    }
}
