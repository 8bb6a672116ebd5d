/*
 * Saves objects to XML files and reads them back from files or strings using XmlSerializer. Saving
 * logs any failure and rethrows it. Loading from a file returns default(T) when the file is
 * missing or cannot be read, while loading from a string lets exceptions reach the caller.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.misc
{
	/// <summary>Generic class file serialization and deserialization to and from XML</summary>
	public static class XMLFileSerializer
	{
		
		public static void SerializeToXML<T>(T t, string filename)
		{
			try
			{
			   var ns = new XmlSerializerNamespaces();
			   // Maps the empty prefix to the empty namespace so the root element is written
			   // without the xsi and xsd declarations.
			   ns.Add(string.Empty, string.Empty);
			   // Uses the runtime type instead of T so that a derived object is written with all
			   // its members.
			   XmlSerializer serializer = new XmlSerializer(t.GetType());
			   using (TextWriter textWriter = new StreamWriter(filename))
			   {
			      serializer.Serialize(textWriter, t, ns);
			   }
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error saving XML to " + filename + ": " + ex.ToString());
				// The caller learns that the file was not saved.
				throw;
			}
		}

		public static T DeserializeFromXML<T>(string filename)
		{
			T t = default(T);
			try
			{
				// A missing file is not treated as an error, and t stays default, which is null
				// for reference types.
				if (File.Exists(filename))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(T));
					using (TextReader textReader = new StreamReader(filename))
					{
						t = (T)deserializer.Deserialize(textReader);
					}
				}

			}
			catch (Exception ex)
			{
				// Failure is only logged, so the caller gets the default value.
				Console.WriteLine("Error reading XML from " + filename + ": " + ex.ToString());
			}
			return t;
		}

		/// <summary>
		/// Unlike DeserializeFromXML, this throws on malformed input instead of returning default.
		/// </summary>
		public static T XmlDeserializeFromString<T>(string objectData)
		{
			return (T)XmlDeserializeFromString(objectData, typeof(T));
		}

		private static object XmlDeserializeFromString(string objectData, Type type)
		{
			var serializer = new XmlSerializer(type);
			object result;

			using (TextReader reader = new StringReader(objectData))
			{
				result = serializer.Deserialize(reader);
			}

			return result;
		}

	} //class
}
