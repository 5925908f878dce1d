// Stand-in for the utilities library's VCXmlFileDataSerializer: reads and writes an object as an
// XML file with XmlSerializer.
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Reads <see cref="SerializationObj"/> from an XML file and writes it there, in the layout
    /// the XmlSerializer gives T (its Xml* attributes).
    /// </summary>
    /// <typeparam name="T">The type of the file's root object.</typeparam>
    public class VCXmlFileDataSerializer<T> where T : class
    {
        private readonly string _filePath;

        /// <summary>
        /// Names the file.
        /// </summary>
        /// <param name="filePath">Path of the XML file.</param>
        /// <param name="ownerType">The type of the caller; the layout comes from T alone.</param>
        public VCXmlFileDataSerializer(string filePath, Type ownerType)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// The object read by <see cref="ReadData"/> or to be written by <see cref="SaveData"/>.
        /// </summary>
        public T SerializationObj { get; set; }

        /// <summary>
        /// Reads the file into <see cref="SerializationObj"/>.
        /// </summary>
        /// <returns>False when the file is missing or does not hold a T.</returns>
        public bool ReadData()
        {
            if (string.IsNullOrWhiteSpace(_filePath) || !File.Exists(_filePath))
            {
                SLBTracer.Text(BTraceLevel.Err, "Data file \"{0}\" not found!", _filePath);
                return false;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (XmlReader reader = XmlReader.Create(_filePath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                {
                    SerializationObj = (T)serializer.Deserialize(reader);
                }
                return true;
            }
            catch (Exception e) when (e is InvalidOperationException || e is XmlException || e is IOException || e is UnauthorizedAccessException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Data file \"{0}\" can't be read: {1}", _filePath, e.InnerException?.Message ?? e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes <see cref="SerializationObj"/> to the file, replacing what it held. The folder
        /// must exist.
        /// </summary>
        /// <returns>False when there is nothing to write or the file can't be written.</returns>
        public bool SaveData()
        {
            if (string.IsNullOrWhiteSpace(_filePath) || SerializationObj == null)
            {
                SLBTracer.Text(BTraceLevel.Err, "No data or no file \"{0}\" to write!", _filePath);
                return false;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (XmlWriter writer = XmlWriter.Create(_filePath, new XmlWriterSettings { Indent = true }))
                {
                    serializer.Serialize(writer, SerializationObj);
                }
                return true;
            }
            catch (Exception e) when (e is InvalidOperationException || e is IOException || e is UnauthorizedAccessException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Data file \"{0}\" can't be written: {1}", _filePath, e.InnerException?.Message ?? e.Message);
                return false;
            }
        }
    }
}
