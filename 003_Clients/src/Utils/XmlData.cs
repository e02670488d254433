/*
 * Writes objects out as simple XML by reflection and reads them back. GetObjectXml emits one
 * element named after the runtime type, with one child per public field marked XmlDataSerialize
 * that holds the field's value as invariant-culture text; GetListXml joins several such elements.
 * ObjectFromXml and ListFromXml create instances through a parameterless constructor and then fill
 * their fields from child elements through ObjectUpdate. The Vector3 and Quaternion helpers read
 * x, y, z and w attributes of a node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Xml;
using Pixel.Server.Clients.DogFight.Data.Requests;

namespace Pixel.Server.Utils
{
	public sealed class XmlData
	{
		public static bool UseNewLine = true;
		public static bool UseIndent = true;
		
		internal static string nlStr = "\r\n";
		internal static string inStr = "   ";
		
		
		/// <summary>
		/// Type.GetFields() with no binding flags returns only public fields, so a marked private
		/// field is never written.
		/// </summary>
		private static List<FieldInfo> GetSerializeFields(Type t, object data)
		{
			FieldInfo[] fields = t.GetFields();
			List<FieldInfo> serializeFields = new List<FieldInfo>();
			foreach (FieldInfo fi in fields)
			{
				object[] attrs = fi.GetCustomAttributes(typeof(XmlDataSerialize), true);
				if (attrs.Length > 0)
					serializeFields.Add(fi);
			}
			return serializeFields;
		}
		
		public static string GetMemberXml(Type t, object data, FieldInfo member, int indent)
		{
			string ind = CreateInd(indent);
			string nl = XmlData.nlStr;
			string tagName = member.Name;
			object val = member.GetValue(data);
			// A null value gives an empty element; any other value is escaped so markup characters
			// cannot break the output, e.g. "a<b" becomes "a&lt;b".
			string valStr = (val == null ? "" : SecurityElement.Escape(Convert.ToString(val, CultureInfo.InvariantCulture)));
			return ind + "<" + tagName + ">" + valStr + "</" + tagName + ">" + nl;
		}
		
		private static string CreateInd(int cnt)
		{
			string res = "";
			for (int i = 0; i < cnt; i++)
				res += XmlData.inStr;
			return res;
		}
		
		/// <summary>
		/// For a type P with a marked field n = 3 at indent 0, the result is "&lt;P&gt;", "
		/// &lt;n&gt;3&lt;/n&gt;" and "&lt;/P&gt;" on three lines, with no newline after the closing
		/// tag; GetListXml adds that newline.
		/// </summary>
		public static string GetObjectXml(object data, int indent = 0)
		{
			string ind = CreateInd(indent);
			string nl = XmlData.nlStr;
			string res = ind + "<";
			Type ot = data.GetType();
			res += ot.Name + ">" + nl;
			List<FieldInfo> fis = GetSerializeFields(ot, data);
			foreach (FieldInfo fi in fis)
			{
				res += GetMemberXml(ot, data, fi, indent + 1);
			}
			res += ind + "</" + ot.Name + ">";
			
			return res;
		}
		
		/// <summary>
		/// Returns null when the type has no public parameterless constructor; malformed XML makes
		/// LoadXml throw.
		/// </summary>
		public static object ObjectFromXml(string dataStr, Type objType)
		{
			ConstructorInfo constructor = objType.GetConstructor(new Type[0]);
			if (constructor != null)
			{
				object res = constructor.Invoke(new object[] { });
				XmlData.ObjectUpdate(ref res, dataStr);
				
				return res;
			}
			return null;
		}
		
		/// <summary>
		/// The document's first child is taken as the object element, and each of its child
		/// elements is matched to a public field by name. Unknown names are skipped, and fields of
		/// any type other than float, int or string keep the values set by the constructor.
		/// </summary>
		private static void ObjectUpdate(ref object obj, string xml)
		{
			Type objType = obj.GetType();
			
			XmlDocument doc = new XmlDocument();
			// With a null resolver the document does not load external resources such as DTDs.
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			
			XmlNode fn = doc.ChildNodes[0];
			for (int i = 0; i < fn.ChildNodes.Count; i++)
			{
				XmlNode ch = fn.ChildNodes[i];
				
				FieldInfo info = objType.GetField(ch.Name);
				
				if (info == null)
					continue;
				
				switch (info.FieldType.Name)
				{
					case "Single":
						info.SetValue(obj, Conv.StringToSingle(ch.InnerText));
						break;
					
					case "Int32":
						// Convert.ToInt32 parses with the current culture and throws on
						// non-numeric text, whereas floats go through StringToSingle.
						info.SetValue(obj, Convert.ToInt32(ch.InnerText));
						break;
					
					case "String":
						info.SetValue(obj, ch.InnerText);
						break;
					
					default:
						break;
				}
			}
		}
		
		/// <summary>
		/// Expects one root element whose children are each one object; each child's OuterXml is
		/// parsed again as a separate document.
		/// </summary>
		public static object[] ListFromXml(Type objType, string xml)
		{
			List<object> res = new List<object>();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			
			ConstructorInfo constructor = objType.GetConstructor(new Type[0]);
			for (int i = 0; i < doc.FirstChild.ChildNodes.Count; i++)
			{
				XmlNode node = doc.FirstChild.ChildNodes[i];
				object val = constructor.Invoke(new object[0]);
				ObjectUpdate(ref val, node.OuterXml);
				
				res.Add(val);
			}
			return res.ToArray();
		}
		/// <summary>
		/// The output has no enclosing root element, so it has to be wrapped in one before
		/// ListFromXml can read it back.
		/// </summary>
		public static string GetListXml(object[] objs, int indent = 0)
		{
			string nl = nlStr;
			string ind = CreateInd(indent);
			string res = "";
			foreach (object obj in objs)
			{
				res += ind + GetObjectXml(obj, indent + 1) + nl;
			}
			return res;
		}
		
		
		
		
		/// <summary>
		/// Each decs character is replaced by decr before Convert.ToSingle parses the text with the
		/// current culture; the overloads below use StringToSingle instead.
		/// </summary>
		public static Vector3 XmlNodeToVector3(XmlNode xn, char decs, char decr)
		{
			return new Vector3
			(
				  System.Convert.ToSingle(xn.Attributes["x"].Value.Replace(decs, decr))
				, System.Convert.ToSingle(xn.Attributes["y"].Value.Replace(decs, decr))
				, System.Convert.ToSingle(xn.Attributes["z"].Value.Replace(decs, decr))
			);
		}
		
		public static Quaternion XmlNodeToQuaternion(XmlNode xn, char decs, char decr)
		{
			return new Quaternion
			(
				  System.Convert.ToSingle(xn.Attributes["x"].Value.Replace(decs, decr))
				, System.Convert.ToSingle(xn.Attributes["y"].Value.Replace(decs, decr))
				, System.Convert.ToSingle(xn.Attributes["z"].Value.Replace(decs, decr))
				, System.Convert.ToSingle(xn.Attributes["w"].Value.Replace(decs, decr))
			);
		}
		
		public static Vector3 XmlNodeToVector3(XmlNode xn)
		{
			return new Vector3(
				  Conv.StringToSingle(xn.Attributes["x"].Value)
				, Conv.StringToSingle(xn.Attributes["y"].Value)
				, Conv.StringToSingle(xn.Attributes["z"].Value)
			);
		}
		
		public static Quaternion XmlNodeToQuaternion(XmlNode xn)
		{
			return new Quaternion(
				  Conv.StringToSingle(xn.Attributes["x"].Value)
				, Conv.StringToSingle(xn.Attributes["y"].Value)
				, Conv.StringToSingle(xn.Attributes["z"].Value)
				, Conv.StringToSingle(xn.Attributes["w"].Value)
			);
		}
	}
	
	/// <summary>
	/// A marker with no members; GetSerializeFields picks a field only when the field carries this
	/// attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
	sealed class XmlDataSerialize : Attribute
	{ }
	
}
