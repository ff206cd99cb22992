using System.Net;

namespace JalveVex.Framework.Text
{
	/// <summary>
	/// A text with its HTML form.
	/// </summary>
	public class FormattedText
	{
		private string text;

		public FormattedText(string text)
		{
			this.text = text;
		}

		public string Text
		{
			get
			{
				return text;
			}
		}

		public string GetHtmlText()
		{
			return WebUtility.HtmlEncode(text).Replace("\n", "<br/>");
		}
	}
}
