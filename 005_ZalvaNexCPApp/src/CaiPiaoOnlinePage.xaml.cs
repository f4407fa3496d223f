/*
 * Implements IPage with no behaviour of its own: Init, Release, ApplyChangedGlobalInfo and
 * NotifyChangedGlobalInfo are empty, and IsFrozen is only a stored flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;



namespace ZalvaNex.CP.App
{
    /// <summary>
    /// Interaction logic for CaiPiaoOnlinePage.xaml
    /// </summary>
    public partial class CaiPiaoOnlinePage : UserControl, IPage
    {
        public CaiPiaoOnlinePage()
        {
            InitializeComponent();
        }

        public void ApplyChangedGlobalInfo()
        {
            
        }

       

        public void Init()
        {
        }

        public bool IsFrozen { get; set; }
        public void Release()
        {
        }

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
        }
    }
}
