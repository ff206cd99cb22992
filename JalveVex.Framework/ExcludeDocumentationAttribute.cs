using System;

namespace JalveVex.Framework
{
	/// <summary>
	/// Marks a class that the documentation leaves out.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public class ExcludeDocumentationAttribute : Attribute
	{
	}
}
