/*
 * Reads XML attribute values as typed results from either an XmlNode or an XmlReader, and also
 * edits attributes and writes documents as indented text. Most readers come in pairs. The overload
 * without a default goes through the required-string reader and throws when the attribute is
 * missing, empty or unparsable; the overload with a default returns that default in all three
 * cases. Every typed reader starts from one of the two defaulting string readers, so their rules
 * on null nodes and absent attributes hold throughout. Integers are parsed with the current
 * culture, while doubles and dates use the invariant culture.
 */
namespace Ease.Helpers
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// 封装操作“.net.xml.XmlAttribute”的静态操作方法。
    /// </summary>
    public sealed class XmlHelper
    {
        /// <summary>
        /// 读取Xml 节点xn的子节点childName的inner Xml。
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="childName">要读取的子节点名字。</param>
        /// <returns>子节点childName的inner Xml</returns>
        public static string ReadXmlChildNodeValue(XmlNode xn, string childName)
        {
            // childName is an XPath evaluated relative to xn, so a plain name matches only a
            // direct child and only the first match is used. InnerXml keeps any markup inside it:
            // if the child a holds <b>x</b>, the result is <b>x</b>, and a missing child gives an
            // empty string.
            XmlNode childNode = xn.SelectSingleNode(childName);
            if (childNode != null)
            {
                return childNode.InnerXml;
            }
            return string.Empty;
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回string 类型。
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <param name="defVal">默认value</param>
        /// <returns>属性的值，string 类型。</returns>
        public static string ReadXmlAttrValue(XmlNode xn, string attrName, string defVal = "")
        {
            // A null node, or a node kind with no attribute collection such as a text node, gives
            // defVal instead of throwing.
            if (xn == null || xn.Attributes == null)
            {
                return defVal;
            }

            XmlAttribute attr = xn.Attributes[attrName];
            // An attribute that is present but empty returns the empty string, not defVal.
            if (attr != null)
            {
                return attr.Value;
            }
            return defVal;
        }

        public static T ReadXmlAttrValueEnum<T>(XmlNode xn, string attrName, T defVal, bool ignoreCase)
        {
            // A missing or empty attribute gives defVal. Otherwise Enum.Parse needs a member name
            // or a number and throws ArgumentException for anything else; for example,
            // storedprocedure with ignoreCase true gives CommandType.StoredProcedure.
            string value = ReadXmlAttrValue(xn, attrName);
            if (string.IsNullOrEmpty(value))
            {
                return defVal;
            }
            return (T)Enum.Parse(typeof(T), value, ignoreCase);
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Int32 类型。
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Int32 类型。</returns>
        public static int ReadXmlAttrValueInt32(XmlNode xn, string attrName)
        {
            // The three-argument call binds to the bool overload, which throws when the attribute
            // is missing or empty. Text that is not an Int32, such as 1.5 or 3000000000, then
            // throws the invalid error below.
            string value = ReadXmlAttrValue(xn, attrName, true);
            int attr;

            if (Int32.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static int ReadXmlAttrValueInt32(XmlNode xn, string attrName, int defVal)
        {
            // Missing, empty and out-of-range text all give defVal. For example, 3000000000
            // overflows Int32, so TryParse returns false and defVal is returned.
            string value = ReadXmlAttrValue(xn, attrName);
            int attr;

            if (Int32.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回 UInt32 类型。
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，UInt32 类型。</returns>
        public static uint ReadXmlAttrValueUInt32(XmlNode xn, string attrName)
        {
            // Follows the same path as the Int32 reader. A sign, as in -1, is rejected by
            // uint.TryParse and throws the invalid error.
            string value = ReadXmlAttrValue(xn, attrName, true);
            uint attr;

            if (uint.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static uint ReadXmlAttrValueUInt32(XmlNode xn, string attrName, uint defVal)
        {
            // Negative or too-large text returns defVal; for example, -1 gives defVal.
            string value = ReadXmlAttrValue(xn, attrName);
            uint attr;

            if (uint.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Int64 类型。
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Int64 类型。</returns>
        public static long ReadXmlAttrValueInt64(XmlNode xn, string attrName)
        {
            // Required like the other typed readers, and accepts the full signed 64-bit range.
            string value = ReadXmlAttrValue(xn, attrName, true);
            long attr;

            if (Int64.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static long ReadXmlAttrValueInt64(XmlNode xn, string attrName, long defVal)
        {
            // Falls back to defVal for any text that Int64.TryParse rejects, including a missing
            // attribute.
            string value = ReadXmlAttrValue(xn, attrName);
            long attr;

            if (Int64.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Int64 类型。
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Int64 类型。</returns>
        public static long ReadXmlAttrValueUInt64(XmlNode xn, string attrName)
        {
            // Reads the attribute through Int64.TryParse and returns a long, exactly as
            // ReadXmlAttrValueInt64 does. For example, -5 gives -5.
            string value = ReadXmlAttrValue(xn, attrName, true);
            long attr;

            if (Int64.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static long ReadXmlAttrValueUInt64(XmlNode xn, string attrName, long defVal)
        {
            // Returns defVal whenever Int64.TryParse rejects the text.
            string value = ReadXmlAttrValue(xn, attrName);
            long attr;

            if (Int64.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Double类型。
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Double 类型。</returns>
        public static double ReadXmlAttrValueDouble(XmlNode xn, string attrName)
        {
            // Float with AllowThousands in the invariant culture accepts forms such as 1,234.5,
            // giving 1234.5, and 1e3, giving 1000. The same text gives the same number whatever
            // the machine's regional settings.
            string value = ReadXmlAttrValue(xn, attrName, true);
            double attr;

            if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static double ReadXmlAttrValueDouble(XmlNode xn, string attrName, double defVal)
        {
            string value = ReadXmlAttrValue(xn, attrName);
            double attr;

            // Same number rules as the required overload, but missing or unparsable text gives
            // defVal instead of an exception.
            if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Boolean 类型。
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Boolean 类型。</returns>
        public static bool ReadXmlAttrValueBoolean(XmlNode xn, string attrName)
        {
            // 1 and 0 are checked before Boolean.TryParse, which accepts true and false in any
            // letter case. Anything else, such as yes, throws the invalid error.
            string value = ReadXmlAttrValue(xn, attrName, true);

            if (value == "1") { return true; }
            if (value == "0") { return false; }

            bool attr;

            if (Boolean.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static bool ReadXmlAttrValueBoolean(XmlNode xn, string attrName, bool defVal)
        {
            // A missing attribute reads as empty, which matches neither shortcut and fails
            // TryParse, so defVal is returned.
            string value = ReadXmlAttrValue(xn, attrName);
            if (value == "1") { return true; }
            if (value == "0") { return false; }

            bool attr;
            if (Boolean.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal;
        }

        public static DateTime ReadXmlAttrValueDateTime(XmlNode xn, string attrName, DateTime defVal)
        {
            // Missing or unparsable text gives defVal rather than an exception.
            string value = ReadXmlAttrValue(xn, attrName);
            DateTime attr;

            // Parsed with the invariant culture, so the same text gives the same date on every
            // machine.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回string 类型.
        /// </summary>
        /// <param name="xn">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，string 类型。</returns>
        public static string ReadXmlAttrValue(XmlNode xn, string attrName, bool required)
        {
            // The required typed readers call this overload. An empty attribute counts as missing;
            // with required false, the value or an empty string is returned unchanged.
            string value = ReadXmlAttrValue(xn, attrName);

            // Not requried, or required and having value, then return it.
            if (!required || value.Length > 0)
            {
                return value;
            }

            throw new Exception(String.Format("Attribute ({0}) is required!", attrName));
        }

        public static string ReadXmlAttrValue(XmlReader reader, string attrName, string defVal = "")
        {
            // The reader's indexer reads attributes of the node it is currently on, without moving
            // the reader, and gives null for an absent attribute, which becomes defVal.
            return reader[attrName] ?? defVal;
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回string 类型。
        /// </summary>
        /// <param name="reader">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，string 类型。</returns>
        public static string ReadXmlAttrValue(XmlReader reader, string attrName, bool required)
        {
            // Mirrors the XmlNode version: an empty or absent attribute throws when required is
            // true.
            string value = ReadXmlAttrValue(reader, attrName);

            if (!required || value.Length > 0)
            {
                // Not requried, or required and having value, then return it.
                return value;
            }
            
            throw new Exception(String.Format("Attribute ({0}) is required!", attrName));
        }

        public static T ReadXmlAttrValueEnum<T>(XmlReader reader, string attrName, T defVal, bool ignoreCase)
        {
            // Same rules as the XmlNode enum reader: empty text gives defVal, and an unknown name
            // throws ArgumentException.
            string value = ReadXmlAttrValue(reader, attrName);
            if (string.IsNullOrEmpty(value))
            {
                return defVal;
            }
            return (T)Enum.Parse(typeof(T), value, ignoreCase);
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Int32 类型。
        /// </summary>
        /// <param name="reader">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Int32 类型。</returns>
        public static int ReadXmlAttrValueInt32(XmlReader reader, string attrName)
        {
            // The XmlReader readers repeat the XmlNode ones and differ only in where the string
            // comes from. Here a missing or empty attribute throws "required", and a non-integer
            // throws "invalid".
            string value = ReadXmlAttrValue(reader, attrName, true);
            int attr;

            if (Int32.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static int ReadXmlAttrValueInt32(XmlReader reader, string attrName, int defVal)
        {
            // For example, 42 gives 42, while an absent attribute or 4.2 gives defVal.
            string value = ReadXmlAttrValue(reader, attrName);
            int attr;

            if (Int32.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回 UInt32 类型。
        /// </summary>
        /// <param name="reader">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，UInt32 类型。</returns>
        public static uint ReadXmlAttrValueUInt32(XmlReader reader, string attrName)
        {
            // Missing or empty text throws "required", and negative or too-large text throws
            // "invalid".
            string value = ReadXmlAttrValue(reader, attrName, true);
            uint attr;

            if (uint.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static uint ReadXmlAttrValueUInt32(XmlReader reader, string attrName, uint defVal)
        {
            // Any text uint.TryParse rejects, such as -1, gives defVal.
            string value = ReadXmlAttrValue(reader, attrName);
            uint attr;

            if (uint.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Int64 类型。
        /// </summary>
        /// <param name="reader">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Int64 类型。</returns>
        public static long ReadXmlAttrValueInt64(XmlReader reader, string attrName)
        {
            // Accepts the full signed 64-bit range; other text throws "invalid".
            string value = ReadXmlAttrValue(reader, attrName, true);
            long attr;

            if (Int64.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static long ReadXmlAttrValueInt64(XmlReader reader, string attrName, long defVal)
        {
            // Falls back to defVal for any text Int64.TryParse rejects.
            string value = ReadXmlAttrValue(reader, attrName);
            long attr;

            if (Int64.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Int64 类型。
        /// </summary>
        /// <param name="reader">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Int64 类型。</returns>
        public static long ReadXmlAttrValueUInt64(XmlReader reader, string attrName)
        {
            // Reads the attribute through Int64.TryParse and returns a long, exactly as the
            // XmlReader ReadXmlAttrValueInt64 does.
            string value = ReadXmlAttrValue(reader, attrName, true);
            long attr;

            if (Int64.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static long ReadXmlAttrValueUInt64(XmlReader reader, string attrName, long defVal)
        {
            // Returns defVal whenever Int64.TryParse rejects the text.
            string value = ReadXmlAttrValue(reader, attrName);
            long attr;

            if (Int64.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Double类型。
        /// </summary>
        /// <param name="reader">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Double 类型。</returns>
        public static double ReadXmlAttrValueDouble(XmlReader reader, string attrName)
        {
            // Uses the invariant culture, so 1,234.5 reads as 1234.5 on every machine.
            string value = ReadXmlAttrValue(reader, attrName, true);
            double attr;

            if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static double ReadXmlAttrValueDouble(XmlReader reader, string attrName, double defVal)
        {
            // Missing or unparsable text gives defVal, under the same invariant number rules.
            string value = ReadXmlAttrValue(reader, attrName);
            double attr;

            if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 读取Xml 节点xn的属性attrName的值，返回Boolean 类型。
        /// </summary>
        /// <param name="reader">要读取的节点。</param>
        /// <param name="attrName">要读取的属性名字。</param>
        /// <returns>属性的值，Boolean 类型。</returns>
        public static bool ReadXmlAttrValueBoolean(XmlReader reader, string attrName)
        {
            // 1 and 0 are taken before TryParse, which accepts true and false in any case; any
            // other text throws.
            string value = ReadXmlAttrValue(reader, attrName, true);

            if (value == "1") { return true; }
            if (value == "0") { return false; }

            bool attr;

            if (Boolean.TryParse(value, out attr))
            {
                return attr;
            }
            throw new Exception(String.Format("Attribute ({0}) is invalid!", attrName));
        }

        public static bool ReadXmlAttrValueBoolean(XmlReader reader, string attrName, bool defVal)
        {
            // An absent attribute becomes an empty string, which fails every check and returns
            // defVal.
            string value = ReadXmlAttrValue(reader, attrName);
            if (value == "1") { return true; }
            if (value == "0") { return false; }

            bool attr;

            if (Boolean.TryParse(value, out attr))
            {
                return attr;
            }
            return defVal;
        }

        public static DateTime ReadXmlAttrValueDateTime(XmlReader reader, string attrName, DateTime defVal)
        {
            // Parsed with the invariant culture, as in the XmlNode version; missing or unparsable
            // text gives defVal.
            string value = ReadXmlAttrValue(reader, attrName);
            DateTime attr;

            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out attr))
            {
                return attr;
            }
            return defVal; 
        }

        /// <summary>
        /// 创建并新增一个Xml 子结点。
        /// </summary>
        /// <param name="xn">将要添加子结点的父节点。</param>
        /// <param name="type">子节点类型。</param>
        /// <param name="name">子节点名。</param>
        /// <returns>新增的子节点。</returns>
        public static XmlNode AddChildNode(XmlNode xn, XmlNodeType type, String name)
        {
            // xn must belong to a document, because its OwnerDocument creates the child. The child
            // takes xn's namespace URI and is appended after any existing children.
            XmlNode node = xn.OwnerDocument.CreateNode(type, name, xn.NamespaceURI);
            xn.AppendChild(node);

            return node;
        }

        /// <summary>
        /// 在一个Xml 结点中添加或更新一个属性。
        /// </summary>
        /// <param name="xn">要修改其属性的XmlNode。</param>
        /// <param name="name">属性名称。</param>
        /// <param name="value">属性值。</param>
        public static void AddUpdateXmlAttr(XmlNode xn, string name, string value)
        {
            // A null or empty value means remove: an existing attribute is dropped, and when there
            // is none nothing changes.
            if (value == null || value.Length <= 0)
            {
                // remove the attribute.
                XmlAttribute attr = xn.Attributes[name];
                if (attr != null)
                {
                    xn.Attributes.Remove(attr);
                }
                else
                {
                    return;
                }
            }
            else
            {
                // add a new attribute or update exists one.
                XmlAttribute attr = xn.Attributes[name];
                // An existing attribute keeps its place in the collection and only its value
                // changes. A new one is appended at the end.
                if (attr == null)
                {
                    // The attribute is created by the node's own document, since an attribute from
                    // another document cannot be added to the collection.
                    attr = xn.Attributes.Append(xn.OwnerDocument.CreateAttribute(name));
                }
                attr.Value = value;
            }
        }

        /// <summary>
        /// 在一个Xml 结点中refAttrName属性之后添加或更新一个属性。
        /// </summary>
        /// <param name="xn">要修改其属性的XmlNode。</param>
        /// <param name="name">属性名称。</param>
        /// <param name="value">属性值。</param>
        public static void AddUpdateXmlAttrAfter(XmlNode xn, string name, string value, string refAttrName)
        {
            // Removal works as in AddUpdateXmlAttr: an empty value deletes the attribute if
            // present.
            if (value == null || value.Length <= 0)
            {
                // remove the attribute.
                XmlAttribute attr = xn.Attributes[name];
                if (attr != null)
                {
                    xn.Attributes.Remove(attr);
                }
                else
                {
                    return;
                }
            }
            else
            {
                // reference attribute of attribute collection.
                XmlAttribute refAttr = xn.Attributes[refAttrName];

                // add a new attribute or update exists one.
                XmlAttribute attr = xn.Attributes[name];

                // remove the attribute first.
                if (attr != null)
                {
                    // The attribute is removed and recreated even when it already exists, so that
                    // it ends up directly after refAttrName rather than in its old position.
                    xn.Attributes.Remove(attr);
                }

                attr = xn.OwnerDocument.CreateAttribute(name);
                attr.Value = value;

                // When refAttrName is not on the node, the new attribute goes to the end of the
                // collection.
                if (refAttr != null)
                {
                    xn.Attributes.InsertAfter(attr, refAttr);
                }
                else
                {
                    xn.Attributes.Append(attr);
                }
            }
        }

        /// <summary>
        /// 缩进流出一个xml document 对象。
        /// </summary>
        /// <param name="doc">xml document</param>
        /// <param name="stream">一个流(stream)</param>
        public static void SaveXmlIndentedly(XmlDocument doc, Stream stream)
        {
            // The text is written in Encoding.Default, the same encoding GetIndentedXmlText
            // decodes with.
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Default);
            writer.Formatting = Formatting.Indented;
            // Only the document element is written, so an XML declaration, and comments or
            // processing instructions outside the root element, are left out.
            doc.DocumentElement.WriteTo(writer);
            // The writer is flushed but not closed, so the stream stays open and positioned after
            // the XML for the caller.
            writer.Flush();
        }

        public static string GetIndentedXmlText(XmlDocument doc)
        {
            // stream.ToArray copies the whole buffer regardless of position, and decoding with the
            // same Encoding.Default used for writing turns those bytes back into the indented
            // text.
            MemoryStream stream = new MemoryStream();
            XmlHelper.SaveXmlIndentedly(doc, stream);
            return Encoding.Default.GetString(stream.ToArray());
        }
    }
}
