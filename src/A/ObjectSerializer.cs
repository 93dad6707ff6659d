/*
 * Converts objects of a reference type T to XML text with DataContractSerializer and back. Each
 * call builds its own serializer, so the two static methods share no state and may be called in
 * any order.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace A
{
    /// <summary>
    /// Reads and writes the [DataContract] messages exchanged with the server as XML text.
    /// </summary>
    public class ObjectSerializer<T> where T : class
    {
        public static string SerializeObjectToString(T obj)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            StringBuilder sb = new StringBuilder();
            // Disposing the writer flushes its buffered output, so the StringBuilder is read only
            // after the using block ends.
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                serializer.WriteObject(writer, obj);
            }
            return sb.ToString();
        }

        public static T DeserializeObjectFromString(string xml)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // The as cast yields null instead of throwing when the object read is not a T.
                return serializer.ReadObject(reader) as T;
            }
        }
    }
}
