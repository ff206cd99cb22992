/*
 * Holds one search request as read-only values: the text, the CompareOptions passed on to each
 * element's FindText, and the FindDirection that sets which way pages and matches are walked.
 */
using System.Globalization;

namespace JalveVex.Framework.Model.ToolAreas
{
	/// <summary>
	/// Down starts from the first page and its topmost match; Up starts from the last page and its
	/// bottommost match.
	/// </summary>
	public enum FindDirection
	{
		Down,
		Up
	}

	/// <summary>
	/// What to find, how to compare it, and which way to search.
	/// </summary>
	public class FindTextArgument
	{
		private string findText;
		private CompareOptions options;
		private FindDirection findDirection;

		public FindTextArgument(string findText, CompareOptions options, FindDirection findDirection)
		{
			this.findText = findText;
			this.options = options;
			this.findDirection = findDirection;
		}

		public string FindText
		{
			get
			{
				return findText;
			}
		}

		public CompareOptions Options
		{
			get
			{
				return options;
			}
		}

		public FindDirection FindDirection
		{
			get
			{
				return findDirection;
			}
		}
	}
}
