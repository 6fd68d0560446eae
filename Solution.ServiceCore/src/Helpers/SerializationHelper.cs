using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Solution.Types.CommandXME;

namespace Solution.ServiceCore.Helpers
{
    public class SerializationHelper
    {
        /// <summary>
        ///     Stops issues with varying threading connecting to file system
        /// </summary>
        private static readonly object ExecutionLock = new object();

        /// <summary>
        ///     Serialize the object to the file path specified as an XML file
        /// </summary>
        /// <param name="obj">object to be serialized</param>
        /// <param name="filePath">Path to the XML file</param>
        public static void SerializeToXml(object obj, string filePath)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
            {
                var serializer = new XmlSerializer(obj.GetType());
                TextWriter textWriter = new StreamWriter(filePath);
                serializer.Serialize(textWriter, obj);
                textWriter.Close();
            }
        }

        /// <summary>
        ///     Serialize the object to XML string
        /// </summary>
        /// <param name="obj">object to be serialized</param>
        public static string SerializeToXmlString(object obj)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
            {
                return SerializeToXmlString2(obj);
            }
        }

        /// <summary>
        ///     Deserialize the object out of the specified file
        /// </summary>
        /// <typeparam name="T">Serialized type to deserialize</typeparam>
        /// <param name="filePath">Path to the serialized xml file</param>
        public static T DeserializeFromXml<T>(string filePath)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
            {
                var serializer = new XmlSerializer(typeof(T));
                var fileReader = new StreamReader(filePath);
                var xmlReader = XmlReader.Create(fileReader,
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                var desObj = (T)serializer.Deserialize(xmlReader);
                fileReader.Close();
                return desObj;
            }
        }

        /// <summary>
        ///     Deserialize the object out of the specified string
        /// </summary>
        /// <typeparam name="T">Serialized type to deserialize</typeparam>
        /// <param name="xmlString">Xml string to be deserialized</param>
        /// <returns>Object T</returns>
        public static T DeserializeFromXmlString<T>(string xmlString)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
            {
                return DeserializeFromXmlString2<T>(xmlString);
            }
        }

        /// <summary>
        ///     Serialize an object to a file in binary format
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <param name="filePath">File path to serialize to</param>
        public static void SerializeToBinary(object obj, string filePath)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
            {
                var fs = new FileStream(filePath, FileMode.Create);
                SerializeToBinary(obj, fs);
                fs.Close();
            }
        }

        /// <summary>
        ///     Serialize an object to a stream in binary
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <param name="stream">Stream to serialize to</param>
        public static void SerializeToBinary(object obj, Stream stream)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
            }
        }

        /// <summary>
        ///     Deserialize the object out of the specified file
        /// </summary>
        /// <typeparam name="T">Serialized type to deserialize</typeparam>
        /// <param name="filePath">Path to the serialized binary file</param>
        public static T DeserializeFromBinary<T>(string filePath)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
            {
                var fs = new FileStream(filePath, FileMode.Open);
                var b = DeserializeFromBinary<T>(fs);
                fs.Close();
                return b;
            }
        }

        /// <summary>
        ///     Deserialize the object out of the specified stream
        /// </summary>
        /// <typeparam name="T">Serialized type to deserialize</typeparam>
        /// <param name="stream">Stream to the serialized data</param>
        public static T DeserializeFromBinary<T>(Stream stream)
        {
            var formatter = new BinaryFormatter();
            // Only the project's own types and the plain values and collections they hold are built.
            formatter.Binder = new PayloadBinder();
            var obj = (T)formatter.Deserialize(stream);

            return obj;
        }

        /// <summary>
        ///     Serialize the object to the filepath specified as an encrypted XML file
        /// </summary>
        /// <param name="obj">object to be serialized</param>
        /// <param name="filePath">Path to the XML file</param>
        public static void SerializeToEncryptedXml(object obj, string filePath)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
            {
                var xmlString = SerializeToXmlString2(obj);

                CryptFileHelper.WriteFile(filePath, xmlString);
            }
        }

        // Deserialize an encrypted xml file to an object...
        public static T DeserializeFromEncryptedXml<T>(string filePath)
        {
            // Synchronize access so we don't have issues with potential multi-thread hits on filesystem
            lock (ExecutionLock)
                if (CryptFileHelper.ReadFile(filePath) is String xmlString)
                    if (!string.IsNullOrWhiteSpace(xmlString))
                        return DeserializeFromXmlString2<T>(xmlString);
            return default(T);
        }

        /// <summary>
        ///     Serialize the object to XML string
        ///     Not-Thread-Safe internals
        /// </summary>
        /// <param name="obj">object to be serialized</param>
        private static string SerializeToXmlString2(object obj)
        {
            var serializer = new XmlSerializer(obj.GetType());
            var textWriter = new MemoryStream();
            serializer.Serialize(textWriter, obj);
            textWriter.Close();
            return Encoding.UTF8.GetString(textWriter.ToArray());
        }

        /// <summary>
        ///     Deserialize the object out of the specified string
        ///     Not-Thread-Safe internals
        /// </summary>
        /// <typeparam name="T">Serialized type to deserialize</typeparam>
        /// <param name="xmlString">Xml string to be deserialized</param>
        /// <returns>Object T</returns>
        private static T DeserializeFromXmlString2<T>(string xmlString)
        {
            var serializer = new XmlSerializer(typeof(T));
            var textReader = new StringReader(xmlString);
            var xmlReader = XmlReader.Create(textReader,
                new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            var desObj = (T)serializer.Deserialize(xmlReader);
            textReader.Close();
            return desObj;
        }
    }
}
