/*
 * Writes an object graph to XML and reads it back; Clone does both through a string to make a deep
 * copy. Write names the root element after the value's short type name. WriteValue then recurses:
 * simple values become invariant text, lists become Item elements, and other objects become one
 * element per property chosen by GetProperties. ReadValue mirrors this, finding types from the
 * type attribute through FindType and filling read-only lists in place. Only what GetProperties
 * selects survives a round trip.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;

namespace JalveVex.Framework.Serialization
{
	/// <summary>
	/// Writes an object as XML of its public read-write properties, its collections (read-only
	/// IList properties too) and nested objects, and reads it back. An element carries the type
	/// of its value where that differs from the property's type; a null value is marked null.
	/// Properties marked DesignerSerializationVisibility.Hidden are left out.
	/// </summary>
	public class XSerializationManager
	{
		private const string ItemName = "Item";

		public static void Write(object value, string fileName)
		{
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				Write(value, writer);
			}
		}

		public static void Write(object value, TextWriter writer)
		{
			XmlTextWriter xml = new XmlTextWriter(writer);
			xml.Formatting = Formatting.Indented;
			xml.WriteStartDocument();
			// The declared type is object, so the root always carries a type attribute, which Read
			// needs in order to know what to create.
			WriteValue(xml, value.GetType().Name, value, typeof(object));
			xml.WriteEndDocument();
			xml.Flush();
		}

		public static object Read(string fileName)
		{
			using (StreamReader reader = new StreamReader(fileName))
			{
				return Read(reader);
			}
		}

		public static object Read(TextReader reader)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(reader);
			return ReadValue(doc.DocumentElement, typeof(object), null);
		}

		public static object Clone(object value)
		{
			StringWriter writer = new StringWriter();
			Write(value, writer);
			// Only the properties that GetProperties selects are copied. Everything else keeps
			// whatever value the new object's constructor gives it.
			return Read(new StringReader(writer.ToString()));
		}

		private static bool IsSimple(Type type)
		{
			// Any type whose converter reads strings counts as simple. So a Vector, through
			// VectorConverter, is written as "1; 2" text rather than as X and Y elements.
			return type == typeof(string) || type.IsPrimitive || type.IsEnum ||
				TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string));
		}

		private static PropertyInfo[] GetProperties(Type type)
		{
			ArrayList result = new ArrayList();
			foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!p.CanRead || p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null)
					continue;
				DesignerSerializationVisibilityAttribute visibility = (DesignerSerializationVisibilityAttribute)
					Attribute.GetCustomAttribute(p, typeof(DesignerSerializationVisibilityAttribute));
				if (visibility != null && visibility.Visibility == DesignerSerializationVisibility.Hidden)
					continue;
				// Read-only properties are kept only when they are lists, because ReadValue can
				// fill a list in place but has no way to set anything else.
				if (p.GetSetMethod() != null || typeof(IList).IsAssignableFrom(p.PropertyType))
					result.Add(p);
			}
			return (PropertyInfo[])result.ToArray(typeof(PropertyInfo));
		}

		private static string GetTypeName(Type type)
		{
			// Only the assembly's simple name is written, with no version, culture or key. When
			// this form does not resolve, FindType falls back to searching the loaded assemblies
			// by the full type name.
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		private static Type FindType(string name)
		{
			Type type = Type.GetType(name);
			if (type == null)
			{
				// Takes the part before the first comma, which is the full type name, and returns
				// the match from the first loaded assembly that has one.
				string fullName = name.Split(',')[0].Trim();
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = assembly.GetType(fullName);
					if (type != null)
						break;
				}
			}
			if (type == null)
				throw new XmlException("Unknown type " + name);
			return type;
		}

		private static void WriteValue(XmlTextWriter xml, string name, object value, Type declaredType)
		{
			xml.WriteStartElement(name);
			if (value == null)
			{
				// Null is marked explicitly, since an empty element would otherwise read back as
				// an empty string or a new object.
				xml.WriteAttributeString("null", "true");
			}
			else
			{
				Type type = value.GetType();
				// A type attribute is written only when the runtime type differs from the declared
				// one. List items are declared as object, so every item carries one.
				if (type != declaredType)
					xml.WriteAttributeString("type", GetTypeName(type));
				if (IsSimple(type))
				{
					xml.WriteString(TypeDescriptor.GetConverter(type).ConvertToInvariantString(value));
				}
				else if (value is IList)
				{
					foreach (object item in (IList)value)
						WriteValue(xml, ItemName, item, typeof(object));
				}
				else
				{
					foreach (PropertyInfo p in GetProperties(type))
						WriteValue(xml, p.Name, p.GetValue(value, null), p.PropertyType);
				}
			}
			xml.WriteEndElement();
		}

		/// <summary>
		/// Reads the element as a value of the declared type; a collection is read into the
		/// existing one where it is given.
		/// </summary>
		private static object ReadValue(XmlElement element, Type declaredType, object existing)
		{
			if (element.GetAttribute("null") == "true")
				return null;
			Type type = element.HasAttribute("type") ? FindType(element.GetAttribute("type")) : declaredType;
			if (IsSimple(type))
				return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(element.InnerText);

			// The true argument allows a non-public parameterless constructor. A type without any
			// parameterless constructor throws MissingMethodException here.
			object result = existing != null ? existing : Activator.CreateInstance(type, true);
			IList list = result as IList;
			// Clearing first makes the list match the file, dropping any items a constructor had
			// already put into an existing collection.
			if (list != null)
				list.Clear();
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child == null)
					continue;
				if (list != null)
				{
					list.Add(ReadValue(child, typeof(object), null));
					continue;
				}
				PropertyInfo p = type.GetProperty(child.Name, BindingFlags.Public | BindingFlags.Instance);
				// Elements with no matching public property are skipped, so an element for a
				// property the type lacks does not stop the read.
				if (p == null)
					continue;
				if (p.GetSetMethod() != null)
					p.SetValue(result, ReadValue(child, p.PropertyType, null), null);
				else if (typeof(IList).IsAssignableFrom(p.PropertyType))
					ReadValue(child, p.PropertyType, p.GetValue(result, null));
			}
			return result;
		}
	}
}
