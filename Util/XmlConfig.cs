using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Util
{
    /// <summary>
    /// A settings file of the form &lt;config&gt;&lt;section&gt;&lt;key&gt;value&lt;/key&gt;&lt;/section&gt;&lt;/config&gt;.
    /// The file need not exist yet; SetValue creates and saves it.
    /// </summary>
    public class XmlConfig
    {
        private readonly string _path;
        private readonly XmlDocument _doc = new XmlDocument();

        public XmlConfig(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                _doc.Load(path);
            }
            if (_doc.DocumentElement == null)
            {
                _doc.AppendChild(_doc.CreateElement("config"));
            }
        }

        /// <summary>
        /// The text of the node at xpath, or defaultValue when there is none.
        /// </summary>
        public object GetValue(string xpath, object defaultValue)
        {
            XmlNode node = _doc.SelectSingleNode(xpath);
            return node == null ? defaultValue : node.InnerText;
        }

        public int GetValueInt(string xpath, int defaultValue)
        {
            int value;
            return int.TryParse(Convert.ToString(GetValue(xpath, null), CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Writes /config/section/key and saves the file at once.
        /// </summary>
        public void SetValue(string section, string key, object value)
        {
            XmlElement root = _doc.DocumentElement;
            XmlNode sectionNode = root.SelectSingleNode(section) ?? root.AppendChild(_doc.CreateElement(section));
            XmlNode keyNode = sectionNode.SelectSingleNode(key) ?? sectionNode.AppendChild(_doc.CreateElement(key));
            keyNode.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
            string folder = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(folder);
            _doc.Save(_path);
        }
    }
}
