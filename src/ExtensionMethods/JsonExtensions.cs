using System.Linq;
using System.Xml;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Xml.Linq;

namespace Ethics.HelperModules.ExtensionMethods
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Deserializes the XNode from a JSON string.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="rootName">name of the root element to append when deserializing.</param>
        /// <returns>The deserialized XmlNode</returns>
        public static XmlDocument DeserializeXmlNode(string json, string rootName, string rootPropertyName)
        {
            return DeserializeXmlNode(new StringReader(json), rootName, rootPropertyName);
        }

        /// <summary>
        /// Deserializes the XmlNode from a JSON string nested in a root elment.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="rootName">name of the root element to append when deserializing.</param>
        /// <returns>The deserialized XmlNode</returns>
        public static XmlDocument DeserializeXmlNode(string json, string rootName)
        {
            var settings = new JsonSerializerSettings { Converters = { new XmlNodeConverter { DeserializeRootElementName = rootName } }, DateParseHandling = DateParseHandling.None };
            // Date parsing is off so date-like strings reach the XML as written, not reformatted.
            using (JsonReader reader = new JsonTextReader(new StringReader(json)) { CloseInput = false, DateParseHandling = DateParseHandling.None })
                return (XmlDocument)JsonSerializer.CreateDefault(settings).Deserialize(reader, typeof(XmlDocument));
        }

        /// <summary>
        /// Deserializes the XmlNode from a JSON string nested in a root elment.
        /// </summary>
        /// <param name="textReader">A TextReader containing the XML data to read.</param>
        /// <param name="rootName">name of the root element to append when deserializing.</param>
        /// <returns>The deserialized XmlNode</returns>
        public static XmlDocument DeserializeXmlNode(TextReader textReader, string rootName, string rootPropertyName)
        {
            // Wraps the input as {"rootPropertyName": ...} so a JSON array or value has a single
            // property to become the XML root.
            var rootJsonWrapperPrefix = "{" + JsonConvert.SerializeObject(rootPropertyName) + ":";
            var rootJsonWrapperPostfix = "}";

            using (TextReader rootWrappingTextReader = new StringReader(rootJsonWrapperPrefix)
                .Concat(textReader)
                .Concat(new StringReader(rootJsonWrapperPostfix)))
            {
                var settings = new JsonSerializerSettings { Converters = { new XmlNodeConverter { DeserializeRootElementName = rootName } }, DateParseHandling = DateParseHandling.None };
                // CloseInput false leaves the chained reader to the outer using block.
                using (JsonReader reader = new JsonTextReader(rootWrappingTextReader) { CloseInput = false, DateParseHandling = DateParseHandling.None })
                    return (XmlDocument)JsonSerializer.CreateDefault(settings).Deserialize(reader, typeof(XmlDocument));
            }
        }
    }

    public static class Extensions
    {
        public static TextReader Concat(this TextReader first, TextReader second)
        {
            return new ChainedTextReader(first, second);
        }

        /// <summary>
        /// Reads all of first, then second, as one stream; once first returns -1 it is never read
        /// again.
        /// </summary>
        private class ChainedTextReader : TextReader
        {
            private TextReader first;
            private TextReader second;
            private bool readFirst = true;

            public ChainedTextReader(TextReader first, TextReader second)
            {
                this.first = first;
                this.second = second;
            }

            public override int Peek()
            {
                // Peek does not switch readers, so it returns -1 at the end of first even when
                // second still has data.
                if (readFirst)
                    return first.Peek();
                return second.Peek();
            }

            public override int Read()
            {
                if (readFirst)
                {
                    int value = first.Read();
                    if (value == -1)
                        readFirst = false;
                    else
                        return value;
                }
                return second.Read();
            }

            public override void Close()
            {
                first.Close();
                second.Close();
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    first.Dispose();
                    second.Dispose();
                }
            }
        }
    }
}
