/*
 * Subclasses OnePageView without adding or overriding any behavior.
 */
namespace JalveVex.Framework.Model.Viewing
{
	[ExcludeDocumentation]
	public class IsolatedPageView : OnePageView
	{
		/// <summary>
		/// Passes both arguments unchanged to the base constructor.
		/// </summary>
		public IsolatedPageView(IDocument document, ViewManager manager)
			: base(document, manager)
		{
		}
	}
}
