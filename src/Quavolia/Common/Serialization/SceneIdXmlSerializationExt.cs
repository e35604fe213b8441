/*
 * Writes a SceneId into an XML element's text or an attribute's value, in its Name/Scenario text
 * form, and reads it back with SceneId.Parse. Writing to a null node throws ArgumentNullException.
 * Reading from a null node returns default(SceneId), which equals SceneId.Empty.
 */
using System;
using System.Xml;
using Quavolia.Common.Network;
using ShroudDatabase;

namespace Quavolia.Common.Serialization {
    public static class SceneIdXmlSerializationExt {
        public static XmlElement SerializeSceneIdToXml (this XmlElement outerElem, SceneId value) {
            if (outerElem == null) {
                throw new ArgumentNullException ("outerElem");
            }
            outerElem.InnerText = value.Serialize ();
            return outerElem;
        }

        public static SceneId DeserializeSceneIdFromXml (this XmlNode outerNode) {
            if (outerNode == null) {
                return default(SceneId);
            }
            // Empty inner text also gives SceneId.Empty through Parse.
            return SceneId.Parse (outerNode.InnerText);
        }

        public static XmlAttribute SerializeSceneIdToXml (this XmlAttribute attribute, SceneId value) {
            if (attribute == null) {
                throw new ArgumentNullException ("attribute");
            }
            attribute.Value = value.Serialize ();
            return attribute;
        }

        public static SceneId DeserializeSceneIdFromXml (this XmlAttribute attribute) {
            if (attribute == null) {
                return default(SceneId);
            }
            return SceneId.Parse (attribute.Value);
        }
    }
}
