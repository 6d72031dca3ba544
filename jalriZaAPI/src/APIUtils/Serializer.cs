/*
 * String extension methods that turn text into objects via XML or JSON, and objects into JSON.
 * Deserialize picks the format from a media-type string; with no matching type it tries XML first
 * and then falls back to JSON. Both parsers swallow errors and return null, so a null result means
 * the input could not be read.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace jalriZa.API.APIUtils
{
    public static class Serializer
    {
        /// <summary>
        /// "application/xml" takes the XML branch and "text/json" the JSON branch. The default
        /// "none" matches neither, so XML is parsed once as a test and again to return the result,
        /// and any XML failure leads to JSON.
        /// </summary>
        public static T Deserialize<T>(this string s, String MediaTypeFormatter = "none") where T : class, new()
        {
            if (MediaTypeFormatter.Contains("/xml"))
            {
                return s.DeserializeXml<T>();
            }
            else if (MediaTypeFormatter.Contains("/json"))
            {
                return s.DeserializeJson<T>();
            }
            else if (s.DeserializeXml<T>() != null)
            {
                return s.DeserializeXml<T>();
            }
            else
            {
                return s.DeserializeJson<T>();
            }
        }

        public static T DeserializeXml<T>(this string s) where T : class, new()
        {
            var xs = new XmlSerializer(typeof(T));
            using (var stringReader = new StringReader(s))
            {
                try
                {
                    return (T)xs.Deserialize(stringReader);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        public static T DeserializeJson<T>(this string s) where T : class, new()
        {
            try
            {
                var deserializer = new JavaScriptSerializer();
                // Raises the length limit to the largest int so large payloads are not rejected by
                // the serializer's default limit.
                deserializer.MaxJsonLength = Int32.MaxValue;
                return deserializer.Deserialize<T>(s);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses JavaScriptSerializer, while ControllerBase serializes request bodies with
        /// Newtonsoft.
        /// </summary>
        public static String Serialize<T>(this T obj) where T : class, new()
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);
        }
    }
}
