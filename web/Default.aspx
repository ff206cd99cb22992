<%@ Page Language="C#" %>
<%@ Register Assembly="JalveVex.Instrumentation.Web" Namespace="JalveVex.Instrumentation.Web" TagPrefix="jv" %>
<script runat="server">
	// The instrument, a slider like the control widgets of IMK Manager, is set before Init, where
	// the producer answers the request with it: Default.aspx?format=png&Slider.Value=40
	protected void Page_PreInit(object sender, EventArgs e)
	{
		Producer.InstrumentData = System.IO.File.ReadAllText(Server.MapPath("~/App_Data/Slider.imk"));
	}
</script>
<html>
<body>
	<form runat="server">
		<jv:WidgetProducer ID="Producer" runat="server" />
	</form>
</body>
</html>
