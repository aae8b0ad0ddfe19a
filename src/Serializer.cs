/*
 * Converts between objects and JSON or XML text, using Unity's JsonUtility for JSON and
 * XmlSerializer for XML. The ReadFile variants read a whole file as text and pass it to Read.
 * GetJson drops any text before the first '{'. When the text has no '{', IndexOf returns -1 and
 * Remove throws ArgumentOutOfRangeException.
 */
using System.IO;
using System.Text;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

public static class Serializer {

    public static string GetJson(WWW request) {
        return request.text.Remove(0, request.text.IndexOf('{'));
    }

    public static string GetJson(string text) {
        return text.Remove(0, text.IndexOf('{'));
    }

    // this requires the using UnityEngine
    public static class Json {

        /// <summary> Reads a parameter and returns new instance. </summary>
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        /// <param name="jsonString"> The json. </param>
        /// <returns> A T. </returns>
        public static T Read<T>(string jsonString) where T : class {
            return JsonUtility.FromJson<T>(jsonString);
        }


        /// <summary>
        /// A null encoding falls back to Encoding.Default.
        /// </summary>
        public static T ReadFile<T>(string filePath, Encoding encoding = null) where T : class {
            if (encoding == null) {
                encoding = Encoding.Default;
            }

            string json = File.ReadAllText(filePath, encoding);
            return Read<T>(json);
        }

        public static string Get<T>(T obj, bool prettyPrint = false) where T : class {
            return JsonUtility.ToJson(obj, prettyPrint);
        }

    }

    public static class Xml {

        public static T Read<T>(string xmlString) where T: class {
            // DTD declarations are skipped and no external resources are resolved. The as-cast
            // yields null if the root element deserialises to another type.
            using (StringReader reader = new StringReader(xmlString))
            using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })) {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                return xmlSerializer.Deserialize(xmlReader) as T;
            }
        }

        public static T ReadFile<T>(string filePath) where T : class {
            string xml = File.ReadAllText(filePath);
            return Read<T>(xml);
        }

        public static string Get<T>(T obj) where T : class {
            return GetStringBuilder(obj).ToString();
        }

        /// <summary>
        /// A StringWriter reports UTF-16, so the written XML declaration states encoding utf-16 no
        /// matter how the string is stored later.
        /// </summary>
        public static StringBuilder GetStringBuilder<T>(T obj) where T : class {
            StringWriter writer = new StringWriter(new StringBuilder());
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(writer, obj);
            return writer.GetStringBuilder();
        }
    }
}
