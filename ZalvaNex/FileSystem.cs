using System.IO;
using System.Text;
using System.Xml.Linq;

namespace ZalvaNex
{
    /// <summary>
    /// 文件读写：先写临时文件再替换，写到一半时原文件不受损
    /// </summary>
    public static class FileSystem
    {
        public static void SaveSafeFileForString(string content, string path, Encoding encoding = null)
        {
            CreateFileFolder(path);
            // The temp file sits beside the target, so the move stays on the same volume.
            string tempPath = path + ".tmp";
            File.WriteAllText(tempPath, content, encoding ?? Encoding.UTF8);
            // Replaces any existing file. If the write throws, the original is kept, though a .tmp
            // file may remain.
            File.Move(tempPath, path, true);
        }

        /// <summary>
        /// 读取 XML 文件，文件不存在或格式错误时返回 null
        /// </summary>
        public static XElement ReadXElementWithSafe(string path)
        {
            if (!File.Exists(path)) return null;
            try
            {
                // Only XmlException is caught. IO errors, such as a locked file, still throw.
                return XElement.Load(path);
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// 创建文件所在的目录
        /// </summary>
        public static void CreateFileFolder(string filePath)
        {
            // GetFullPath makes a bare file name resolve to the current directory instead of an
            // empty folder.
            string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        }
    }
}
