/*
 * Builds the window's XAML content and hooks the Loaded event that starts the one-time setup.
 */
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;



namespace ZalvaNex.CP.App
{
    public partial class FXFAEditWindow : RGBWindow
    {

        public FXFAEditWindow()
        {
            InitializeComponent();
            this.Loaded += NormEditPage_Loaded;
        }
        
    }
}
