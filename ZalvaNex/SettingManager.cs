using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace ZalvaNex
{
    /// <summary>
    /// XML 设置文件：无节点名的属性存于根元素，有节点名的存于同名子元素
    /// </summary>
    public class SettingManager
    {
        private readonly XElement _root;

        /// <param name="path">设置文件路径</param>
        /// <param name="autoSave">为 true 时每次写入后立即保存，否则需调用 Save</param>
        public SettingManager(string path, bool autoSave)
        {
            this.FilePath = path;
            this.AutoSave = autoSave;
            try
            {
                // A missing or malformed file is ignored and an empty Settings root is used. The
                // next Save then overwrites that file.
                if (File.Exists(path)) this._root = XElement.Load(path);
            }
            catch (Exception)
            {
            }
            if (this._root == null) this._root = new XElement("Settings");
        }

        private string FilePath { get; set; }

        private bool AutoSave { get; set; }

        public string GetAttributeValue(string name, string node = null)
        {
            // A missing node reads as null, the same as a missing attribute.
            XElement el = string.IsNullOrEmpty(node) ? this._root : this._root.Element(node);
            XAttribute attr = el == null ? null : el.Attribute(name);
            return attr == null ? null : attr.Value;
        }

        public T GetAttributeValue<T>(string name, T defaultValue, string node = null)
        {
            string value = this.GetAttributeValue(name, node);
            if (value == null) return defaultValue;
            // Strings skip conversion, so "" comes back as "" rather than the default.
            if (typeof(T) == typeof(string)) return (T)(object)value;
            try
            {
                // Both this conversion and ToString in SetAttributeValue use the current culture,
                // so values round-trip only under the same culture. A failed conversion returns
                // the default.
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void SetAttributeValue(string name, object value, string node = null)
        {
            XElement el = this._root;
            if (!string.IsNullOrEmpty(node))
            {
                el = this._root.Element(node);
                if (el == null)
                {
                    el = new XElement(node);
                    this._root.Add(el);
                }
            }
            // Null is stored as "". For non-string types it reads back as the default because ""
            // fails conversion.
            el.SetAttributeValue(name, value == null ? "" : value.ToString());
            if (this.AutoSave) this.Save();
        }

        public void Save()
        {
            // Only saves are serialized; SetAttributeValue changes the tree without this lock.
            lock (this._root)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(this.FilePath));
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                // Written in place rather than through a temp file.
                this._root.Save(this.FilePath);
            }
        }
    }
}
