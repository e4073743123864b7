using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace AlveNix.Mellalio.Core.XmlRpc
{
	/// <summary>
	/// Writes and reads XML-RPC methodCall and methodResponse documents. Structs read back as
	/// XmlRpcStruct, arrays as object[], base64 as byte[]. A uint or long that does not fit an
	/// i4 is written as a double.
	/// </summary>
	internal class XmlRpcSerializer
	{
		const string DateTimeFormat = "yyyyMMdd'T'HH':'mm':'ss";

		public void SerializeRequest(Stream stream, XmlRpcRequest request)
		{
			Write(stream, w => {
				w.WriteStartElement("methodCall");
				w.WriteElementString("methodName", request.method);
				w.WriteStartElement("params");
				foreach (object arg in request.args ?? new object[0]) {
					WriteParam(w, arg);
				}
				w.WriteEndElement();
				w.WriteEndElement();
			});
		}

		public void SerializeResponse(Stream stream, XmlRpcResponse response)
		{
			Write(stream, w => {
				w.WriteStartElement("methodResponse");
				if (response.IsFault) {
					XmlRpcStruct fault = new XmlRpcStruct();
					fault["faultCode"] = response.Fault.faultCode;
					fault["faultString"] = response.Fault.faultString ?? string.Empty;
					w.WriteStartElement("fault");
					WriteValue(w, fault);
					w.WriteEndElement();
				} else {
					w.WriteStartElement("params");
					WriteParam(w, response.retVal);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			});
		}

		// The type argument is not used: values are read by the XML-RPC type they carry.
		public XmlRpcRequest DeserializeRequest(TextReader reader, Type svcType)
		{
			XElement root = Load(reader, "methodCall");
			XElement name = root.Element("methodName");
			if (name == null) {
				throw new XmlRpcException("methodCall has no methodName");
			}
			return new XmlRpcRequest(name.Value, ReadParams(root.Element("params")).ToArray());
		}

		public XmlRpcResponse DeserializeResponse(TextReader reader, Type returnType)
		{
			XElement root = Load(reader, "methodResponse");
			XElement fault = root.Element("fault");
			if (fault != null) {
				Hashtable faultStruct = ReadValue(fault.Element("value")) as Hashtable;
				if (faultStruct == null) {
					throw new XmlRpcException("fault does not hold a struct");
				}
				return XmlRpcResponse.FromFault(Convert.ToInt32(faultStruct["faultCode"], CultureInfo.InvariantCulture), (string)faultStruct["faultString"]);
			}
			List<object> values = ReadParams(root.Element("params"));
			if (values.Count != 1) {
				throw new XmlRpcException("methodResponse must hold one param");
			}
			return new XmlRpcResponse(values[0]);
		}

		static void Write(Stream stream, Action<XmlWriter> body)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			settings.NewLineHandling = NewLineHandling.Entitize;
			using (XmlWriter w = XmlWriter.Create(stream, settings)) {
				w.WriteStartDocument();
				body(w);
				w.WriteEndDocument();
			}
		}

		static void WriteParam(XmlWriter w, object value)
		{
			w.WriteStartElement("param");
			WriteValue(w, value);
			w.WriteEndElement();
		}

		static void WriteValue(XmlWriter w, object value)
		{
			w.WriteStartElement("value");
			if (value is int || value is short || value is byte) {
				w.WriteElementString("i4", Convert.ToString(value, CultureInfo.InvariantCulture));
			} else if (value is uint || value is long) {
				long l = Convert.ToInt64(value);
				bool fits = l >= int.MinValue && l <= int.MaxValue;
				w.WriteElementString(fits ? "i4" : "double", l.ToString(CultureInfo.InvariantCulture));
			} else if (value is bool) {
				w.WriteElementString("boolean", (bool)value ? "1" : "0");
			} else if (value is string) {
				w.WriteElementString("string", (string)value);
			} else if (value is double || value is float) {
				w.WriteElementString("double", Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			} else if (value is DateTime) {
				w.WriteElementString("dateTime.iso8601", ((DateTime)value).ToString(DateTimeFormat, CultureInfo.InvariantCulture));
			} else if (value is byte[]) {
				w.WriteElementString("base64", Convert.ToBase64String((byte[])value));
			} else if (value is IDictionary) {
				w.WriteStartElement("struct");
				foreach (DictionaryEntry entry in (IDictionary)value) {
					w.WriteStartElement("member");
					w.WriteElementString("name", entry.Key.ToString());
					WriteValue(w, entry.Value);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			} else if (value is IList) {
				w.WriteStartElement("array");
				w.WriteStartElement("data");
				foreach (object item in (IList)value) {
					WriteValue(w, item);
				}
				w.WriteEndElement();
				w.WriteEndElement();
			} else {
				throw new XmlRpcUnsupportedTypeException(value == null ? typeof(object) : value.GetType());
			}
			w.WriteEndElement();
		}

		static XElement Load(TextReader reader, string rootName)
		{
			XElement root;
			try {
				root = XDocument.Load(reader, LoadOptions.PreserveWhitespace).Root;
			} catch (XmlException ex) {
				throw new XmlRpcException("Invalid XML-RPC document: " + ex.Message, ex);
			}
			if (root.Name != rootName) {
				throw new XmlRpcException(string.Format("Expected {0}, found {1}", rootName, root.Name));
			}
			return root;
		}

		static List<object> ReadParams(XElement parameters)
		{
			List<object> values = new List<object>();
			if (parameters != null) {
				foreach (XElement param in parameters.Elements("param")) {
					values.Add(ReadValue(param.Element("value")));
				}
			}
			return values;
		}

		static object ReadValue(XElement value)
		{
			if (value == null) {
				throw new XmlRpcException("Missing value element");
			}
			XElement typed = value.Elements().FirstOrDefault();
			if (typed == null) {
				return value.Value;
			}
			string text = typed.Value;
			switch (typed.Name.LocalName) {
				case "i4":
				case "int":
					return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
				case "boolean":
					return text.Trim() == "1";
				case "string":
					return text;
				case "double":
					return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
				case "dateTime.iso8601":
					return DateTime.ParseExact(text.Trim(), DateTimeFormat, CultureInfo.InvariantCulture);
				case "base64":
					return Convert.FromBase64String(text.Trim());
				case "struct":
					XmlRpcStruct result = new XmlRpcStruct();
					foreach (XElement member in typed.Elements("member")) {
						result[member.Element("name").Value] = ReadValue(member.Element("value"));
					}
					return result;
				case "array":
					XElement data = typed.Element("data");
					return data == null ? new object[0] : data.Elements("value").Select(ReadValue).ToArray();
				default:
					throw new XmlRpcException("Unsupported XML-RPC type " + typed.Name.LocalName);
			}
		}
	}
}
