/*
 * Serialises a list to XML for the type named in the configuration's JsonAliasName.
 * GetGenericListType resolves that name with Type.GetType and builds List<T> from it,
 * XmlSerializerHeader wraps that type in an XmlSerializer, and GetXmlSerializeString uses the
 * serializer to turn an object into an XML string. A missing alias or unknown type gives a logged
 * error and an empty result, except when GetGenericListType is read directly, which throws on a
 * missing alias.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ethics.HelperModules.SyncLogic
{
    public class SyncLogic
    {

        private SyncSqlConfiguration syncConfig;

        public SyncLogic(SyncSqlConfiguration _config)
        {
            syncConfig = _config;
        }

        /// <summary>
        /// Serializes the header.
        /// </summary>
        /// <returns></returns>
        public XmlSerializer XmlSerializerHeader()
        {
            XmlSerializer serializer = null;

            // Checks the configuration first because GetGenericListType throws when the alias is
            // missing.
            if (syncConfig != null && !string.IsNullOrEmpty(syncConfig.JsonAliasName))
            {
                // An alias that names no type has been logged by GetGenericListType and gives no
                // serializer.
                Type listType = GetGenericListType;
                if (listType != null) serializer = new XmlSerializer(listType);

            }
            else
            {
                Logging.Logger.Log("Assembly Not Found: ClassAssemblyName, DLLAssemblyName", Logging.LogType.Error);
            }
            return serializer;
        }
        public Type GetGenericListType
        {
            get
            {
                if (syncConfig != null && !string.IsNullOrEmpty(syncConfig.JsonAliasName))
                {
                    // Without an assembly-qualified name, Type.GetType only searches the calling
                    // assembly and the core library.
                    Type t = Type.GetType(syncConfig.JsonAliasName);
                    if (t == null)
                    {
                        Logging.Logger.Log($"Assembly Not Found: JsonAliasName={ syncConfig.JsonAliasName}", Logging.LogType.Error);
                        return null;
                    }
                    return typeof(List<>).MakeGenericType(t);
                }
                else
                    throw new Exception("SyncLogic -> GetGenericListType : Class Type Specification Not Found");
            }
        }

        /// <summary>
        /// Returns an empty string when no serializer can be built; list must be of the
        /// List&lt;T&gt; type built above or Serialize throws InvalidOperationException.
        /// </summary>
        public string GetXmlSerializeString(object list)
        {
            string outputXML = string.Empty;
            XmlSerializer xmlSerializer = XmlSerializerHeader();
            if (xmlSerializer != null)
            {
                using (var ms = new MemoryStream())
                {
                    xmlSerializer.Serialize(ms, list);
                    // Rewinds the stream so XmlDocument.Load reads from the start.
                    ms.Position = 0;
                    XmlDocument doc = new XmlDocument();
                    doc.Load(ms);
                    outputXML = doc.InnerXml;
                }
            }
            return outputXML;
        }
    }
}
