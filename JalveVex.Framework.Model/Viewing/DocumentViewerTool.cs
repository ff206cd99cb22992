/*
 * Adds hyperlink browsing on top of a wrapped tool. On each mouse move it hit tests the view,
 * shows the element's tooltip and switches to a hand cursor over elements with a hyperlink. On
 * mouse down it scrolls to a matching bookmark or opens an http, https or mailto link. Every event
 * is then passed on to the wrapped tool.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Model.Design;
using JalveVex.Framework.Model.Viewing;

namespace JalveVex.Framework.Model.Viewing
{
	/// <summary>
	/// Document browsing tool.
	/// </summary>
	[ExcludeDocumentation]
	public class DocumentViewerTool : DecoratorTool
	{
		/// <summary>
		/// Holds whether the pointer is over a hyperlinked element; GetCursor reads it.
		/// </summary>
		bool hyperlinkMode = false;

		public DocumentViewerTool(ViewManager manager, Tool underlayingTool) : base(manager, underlayingTool)
		{
		}


		public override Cursor GetCursor()
		{
			if (hyperlinkMode)
				return Cursors.Hand;
			else
				return base.GetCursor();
		}

		public override void MouseMove(MouseArguments args)
		{
			IDocumentElement element = Manager.View.GetElementAt(new Vector(args.X, args.Y)) as IDocumentElement;
			ITooltipService tooltip = (ITooltipService)Manager.GetService(typeof(ITooltipService));
			if (tooltip != null)
			{
				if (element != null)
					tooltip.ShowTooltip(element.Tooltip);
				else
					tooltip.ShowTooltip(string.Empty);
			}
			if (element != null && element.Hyperlink.Length > 0)
			{
				// The view is refreshed only when the mode flips, so the cursor changes without a
				// redraw on every move.
				if (!hyperlinkMode)
				{
					hyperlinkMode = true;
					Manager.UpdateView();
				}
			}
			else if (hyperlinkMode)
			{
				hyperlinkMode = false;
				Manager.UpdateView();
			}
			base.MouseMove(args);
		}

		public override void MouseDown(MouseArguments args)
		{
			IDocumentElement element = Manager.View.GetElementAt(new Vector(args.X, args.Y)) as IDocumentElement;
			if (element!=null)
			{
				IDocumentElement bookmark = null;
				// A one-character hyperlink skips the bookmark lookup. When no bookmark matches,
				// the text is tried as an external link, and any failure while starting it is
				// ignored.
				if (element.Hyperlink.Length>1)
                    bookmark = Manager.View.FindBookmark(element.Hyperlink);
                if (bookmark != null)
                    Manager.View.EnsureVisible(bookmark);
                else
                {
				    try
				    {
					    Uri target;
					    if (TryGetExternalLink(element.Hyperlink, out target))
						    System.Diagnostics.Process.Start(target.AbsoluteUri);
				    }
				    catch
				    {
				    }
                }
			}
			base.MouseDown (args);
		}

		private static bool TryGetExternalLink(string hyperlink, out Uri target)
		{
			// Only absolute URIs with the http, https or mailto scheme count as external links.
			if (!Uri.TryCreate(hyperlink, UriKind.Absolute, out target))
				return false;
			return target.Scheme == Uri.UriSchemeHttp
				|| target.Scheme == Uri.UriSchemeHttps
				|| target.Scheme == Uri.UriSchemeMailto;
		}
	}
}
