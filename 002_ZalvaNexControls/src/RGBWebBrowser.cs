namespace ZalvaNex.Controls
{
    /// <summary>
    /// WinForms browser, hosted in a WindowsFormsHost.
    /// </summary>
    public class RGBWebBrowser : System.Windows.Forms.WebBrowser
    {
    }
}
