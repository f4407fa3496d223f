/*
 * Dialog that builds or edits a group of indicator conditions for one play type. The base
 * constructor adds one radio button per GroupLuoJiMap entry, and the second constructor restores
 * an existing condition's title, selected radio button and one condition control per saved XML
 * element. On the first Loaded, the indicator tree is filled with norms that pass the play-type
 * check, grouped into folders. Clicking a leaf adds a condition control, and a control's delete
 * request removes it. OK checks for a non-blank name and at least two conditions, then writes the
 * title, the chosen GroupLuoJi and the rebuilt XML into Condition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public partial class NormGroupConditionEditWindow : RGBWindow
    {
        public NormGroupConditionEditWindow(LotteryPlayType playType)
        {
            this.InitializeComponent();

            CurrentPlayType = playType;            
            // Only the first radio button is checked, so a default choice exists whenever the map
            // has entries.
            bool bChecked = true;
            foreach (var pair in DataGroupPart_NormGroupCondition.GroupLuoJiMap)
            {
                // Tag keeps the map key, which is later cast to int for matching and saving.
                RadioButton rBtn = new RadioButton() { Content = pair.Value, Tag = pair.Key };
                GlobalResourceService.SetStyleKey(rBtn, "ToggleButton_Select");
                this.WrapPanel_ConditionLuoJi.Children.Add(rBtn);
                if (bChecked)
                {
                    rBtn.IsChecked = true;
                    bChecked = false;
                }
            }
            
            this.Loaded += new RoutedEventHandler(NormEditPage_Loaded);
        }

        /// <summary>
        /// The chained constructor runs first, so the radio buttons already exist when they are
        /// matched against the saved GroupLuoJi.
        /// </summary>
        public NormGroupConditionEditWindow(LotteryPlayType playType,DataGroupPart_NormGroupCondition condition)
            : this(playType)
        {
            Condition = condition;
            if (Condition != null)
            {
                this.TextBox_Name.Text = Condition.ConditionTitle == null ? "" : condition.ConditionTitle.ToString();
                foreach (RadioButton btn in WrapPanel_ConditionLuoJi.Children)
                {
                    // If no tag matches, the first button checked by the base constructor stays
                    // selected.
                    if ((int)btn.Tag == Condition.GroupLuoJi)
                    {
                        btn.IsChecked = true;
                        break;
                    }
                }
                
                foreach (XElement element in Condition.ToXml().Elements())
                {
                    // Each child element must carry a Norm attribute holding the indicator code.
                    string normCode = element.Attribute("Norm").Value;

                    LotteryDataNorm norm = CoreApp.CurApp.CurClient.NormManager.GetNorm(normCode);
                    // Skips any unknown indicator code, so only that condition is not loaded into
                    // the editor.
                    if(norm == null)
                    {
                        continue;
                    }
                    // Conditions loaded here get the same OnAskDelete handler as those added by
                    // clicking the tree.
                    DataGroupPart_NormCondition normCondition = new DataGroupPart_NormCondition(norm,ConditionPresentType.Auto);
                    // Unlike conditions added from the tree, these get no Loaded handler, so no
                    // number selection window opens for them.
                    normCondition.OnAskDelete += new EventHandler(condition_OnAskDelete);
                    normCondition.LoadXml(element);
                    normCondition.UpdateUIState(2);
                    this.WrapPanel_Condition.Children.Add(normCondition);
                }
                
                // The tip can still show if every saved code was unknown and nothing was added.
                this.CheckConditionEmpty();
            }
        }

        public LotteryPlayType CurrentPlayType
        {
            get;
            private set;
        }

        /// <summary>
        /// Guards against Loaded firing more than once, which would rebuild the tree again.
        /// </summary>
        bool _isLoaded = false;
        List<LotteryDataNorm> _normList;
        /// <summary>
        /// Maps each group key to the collection view bound as that folder's items.
        /// </summary>
        Dictionary<string, ICollectionView> _groupNormView;

        public DataGroupPart_NormGroupCondition Condition
        {
            get;
            private set;
        }

        #region 更新界面显示

        private void LoadNormConfig()
        {
            UpdateShowNormList();
        }

        private void UpdateShowNormList()
        {
            List<LotteryDataNorm> appoints = CoreApp.CurApp.CurClient.NormManager.GetDataNormList();
            _normList = new List<LotteryDataNorm>(appoints.Count);
            foreach (var item in appoints)
            {
                // A norm is kept only when the play-type check returns a Result of 1.
                if (CoreApp.CurApp.CurClient.NormManager.CheckNormForPlayType(item, CurrentPlayType).Result == 1)
                {
                    _normList.Add(item);
                }
            }

            _groupNormView = new Dictionary<string, ICollectionView>();

            // Cleared first so that a repeated call does not duplicate the folders.
            this.ListBox_CodeList.Items.Clear();

            var groups = _normList.GroupBy(x => x.Group);
            foreach (var gp in groups)
            {
                // The "Folder" tag lets the click handler tell folder nodes apart from leaves,
                // which have no tag.
                RGBTreeViewItem tvi = new RGBTreeViewItem() { Tag = "Folder", Header = gp.Key };
                _groupNormView.Add(gp.Key, CollectionViewSource.GetDefaultView(gp.ToList()));

                GlobalResourceService.BindGlobalResource(tvi, RGBTreeViewItem.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(tvi, RGBTreeViewItem.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                GlobalResourceService.BindGlobalResource(tvi, RGBTreeViewItem.ItemTemplateProperty, "CodeTemplate");

                tvi.ItemsSource = _groupNormView[gp.Key];

                this.ListBox_CodeList.Items.Add(tvi);
            }
        }
        #endregion

        private void NormEditPage_Loaded(Object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;

            // The load is queued on the dispatcher instead of running inside the Loaded handler,
            // so it starts only after the handler returns.
            base.Dispatcher.BeginInvoke(
                new Action(
                delegate()
            {
                LoadNormConfig();
            }
            ));
        }

        private void ListBox_CodeList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIElement originalSource = e.OriginalSource as UIElement;
            if (originalSource == null)
            {
                return;
            }
            
            // Only an untagged TreeViewItem with a header counts as a leaf. Clicks on folders are
            // ignored.
            if (originalSource.FindFirstParentByType(typeof(TreeViewItem)) is TreeViewItem tvi && tvi.Tag == null && tvi.Header != null)
            {
                LotteryDataNorm norm = tvi.Header as LotteryDataNorm;
                if (norm == null)
                {
                    return;
                }

                DataGroupPart_NormCondition condition = new DataGroupPart_NormCondition(norm, ConditionPresentType.Auto);
                // This one-time Loaded hook opens the number selection window once the new control
                // is in the visual tree.
                condition.Loaded += new RoutedEventHandler(condition_Loaded);
                condition.OnAskDelete += new EventHandler(condition_OnAskDelete);
                condition.UpdateUIState(2);
                this.WrapPanel_Condition.Children.Add(condition);

                CheckConditionEmpty();

                if (this.WrapPanel_Condition.Children.Count != 0)
                {
                    // The new control is appended at the end, so scrolling right brings it into
                    // view.
                    this.ScrollViewer_Condition.ScrollToRightEnd();
                }
            }
        }

        void condition_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGroupPart_NormCondition condition)
            {
                // Unsubscribing first means a later reload of the same control does not open the
                // window again.
                condition.Loaded -= condition_Loaded;

                condition.ShowNumberSelectWindow();
            }
        }

        void condition_OnAskDelete(object sender, EventArgs e)
        {
            DataGroupPart_NormCondition condition = sender as DataGroupPart_NormCondition;
            this.WrapPanel_Condition.Children.Remove(condition);
            CheckConditionEmpty();
        }

        /// <summary>
        /// Called after every add and remove so the empty tip matches the panel's child count.
        /// </summary>
        private void CheckConditionEmpty()
        {
            if (this.WrapPanel_Condition.Children.Count == 0)
            {
                this.EmptyTip.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.EmptyTip.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
            if (!string.IsNullOrWhiteSpace(this.TextBox_Name.Text))
            {
                // For example, a named group with one condition shows the error and returns
                // without changing Condition.
                if (this.WrapPanel_Condition.Children.Count < 2)
                {
                    RGBMessageBox.Show("指标组合条件至少需要选择两个条件！", "信息提示", null, RGBMesType.Error, RGBMesButtons.OK);
                    return;
                }

                // Condition is created only for a new group. An existing one passed to the
                // constructor is changed in place.
                if (Condition == null)
                {
                    Condition = new DataGroupPart_NormGroupCondition(CurrentPlayType);
                }
                Condition.ConditionTitle = this.TextBox_Name.Text.Trim();

                foreach(RadioButton rBtn in WrapPanel_ConditionLuoJi.Children)
                {
                    if(rBtn.IsChecked == true)
                    {
                        Condition.GroupLuoJi = (int)rBtn.Tag;
                        break;
                    }
                }

                // Every condition's XML becomes a child of one root, which matches the child
                // elements the second constructor reads back with Elements().
                XElement normGroupElement = new XElement("NormGroupCondition");
                // The cast holds because only DataGroupPart_NormCondition controls are added to
                // this panel.
                foreach (DataGroupPart_NormCondition condition in this.WrapPanel_Condition.Children)
                {
                    normGroupElement.Add(condition.ToXml());
                }

                Condition.LoadXml(normGroupElement);
                // Setting DialogResult closes a window shown with ShowDialog, and the caller reads
                // Condition afterwards.
                this.DialogResult = true;
            }
            else
            {
                RGBMessageBox.Show("请输入条件名称！", "信息提示", null, RGBMesType.Error, RGBMesButtons.OK);
                this.TextBox_Name.Focus();                               
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Cancel leaves Condition exactly as it was passed in.
			this.DialogResult = false;
		}
	}
}
