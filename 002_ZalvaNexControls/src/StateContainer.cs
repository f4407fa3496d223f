using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// Hosts a single element, such as the WinForms password box on the login window.
    /// </summary>
    public class StateContainer : ContentControl
    {
    }
}
