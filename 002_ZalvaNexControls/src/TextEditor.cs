using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// 文本编辑框
    /// </summary>
    public class TextEditor : TextBox
    {
    }
}
