using System.IO;
using System.Xml.Serialization;

namespace XmlLib
{
    public class XMLSerializeManager
    {
        /// <summary>
        /// Reads an object of type T from its XML text.
        /// </summary>
        public static T DeserializeObject<T>(string strXml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StringReader reader = new StringReader(strXml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
