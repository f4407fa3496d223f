/*
 * Edits an indicator group condition: a title, one logic choice from GroupLuoJiMap shown as radio
 * buttons, and a list of indicator condition controls. An existing group is rebuilt from its XML,
 * one child element per indicator condition keyed by its Norm attribute. New conditions are added
 * by clicking an indicator in a tree grouped by Group, which is filled once after the window first
 * loads. On OK the controls are serialized into a new NormGroupCondition element and loaded into
 * Condition, which is created if needed, before the dialog result is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using ZalvaNex.Controls;
using ZalvaNex.WinAPI;

namespace ZalvaNex.CP.App
{
    public partial class NormGroupConditionEditWindow : RGBRibbonWindow
    {
        public NormGroupConditionEditWindow()
        {
            InitializeComponent();
            bool isFirst = true;
            RadioButton rbt;
            foreach (var p in DataGroupPart_NormGroupCondition.GroupLuoJiMap)
            {
                // Tag carries the map key, which both the edit constructor and OKButton_Click
                // unbox as int.
                rbt = new RadioButton() { Content = p.Value, Tag = p.Key };
                GlobalResourceService.SetStyleKey(rbt, "ToggleButton_Select");
                this.WrapPanel_ConditionLuoJi.Children.Add(rbt);
                // Checking the first button means a logic value is selected even for a new
                // condition; if the map is empty, no button exists and GroupLuoJi is left
                // untouched on OK.
                if (isFirst)
                {
                    rbt.IsChecked = true;
                    isFirst = false;
                }
            }
            this.Loaded += NormEditPage_Loaded;
        }
        public NormGroupConditionEditWindow(DataGroupPart_NormGroupCondition condition)
            : this()
        {
            this.Condition = condition;
            if (this.Condition != null)
            {
                this.TextBox_Name.Text = Condition.ConditionTitle == null ? "" : condition.ConditionTitle.ToString();
                foreach (RadioButton rbt in this.WrapPanel_ConditionLuoJi.Children)
                {
                    // Replaces the default first-button check with the stored value; if no key
                    // matches, the first button stays checked.
                    if ((int)rbt.Tag == Condition.GroupLuoJi)
                    {
                        rbt.IsChecked = true;
                        break;
                    }
                }
                // Each child element is expected to name an indicator by its unique key in a Norm
                // attribute, the same shape that OKButton_Click produces.
                var xmlCondition = this.Condition.ToXml();
                string normUniqueKey;
                LotteryDataNorm norm;
                DataGroupPart_NormCondition condition1;
                foreach (var p in xmlCondition.Elements())
                {
                    normUniqueKey = p.Attribute("Norm").Value;
                    norm = CoreClient.Current.NormManager.GetNorm(normUniqueKey);
                    // Skips an indicator that no longer exists, so only its condition is left
                    // out of the editor.
                    if (norm == null)
                    {
                        continue;
                    }
                    condition1 = new DataGroupPart_NormCondition(norm, ConditionPresentType.Auto);
                    condition1.LoadXml(p);
                    condition1.OnAskDelete += this.condition_OnAskDelete;
                    condition1.UpdateUIState(2);
                    this.WrapPanel_Condition.Children.Add(condition1);
                }
                // Runs once after every restored condition is added, so the empty tip matches the
                // rebuilt list.
                this.CheckConditionEmpty();
            }
        }

        public DataGroupPart_NormGroupCondition Condition { get; private set; }

        private void LoadNormConfig()
        {
            this.UpdateShowNormList();
        }
        #region UI相关
        private List<LotteryDataNorm> _normList;
        /// <summary>
        /// Maps each Group key to a collection view over that group's indicators, which serves as
        /// the items source of the group's folder node; both fields are replaced on every call to
        /// UpdateShowNormList.
        /// </summary>
        private Dictionary<string, ICollectionView> _groupNormView;

        private void UpdateShowNormList()
        {
            this._normList = CoreClient.Current.NormManager.GetDataNormsForCurrentPlayType();
            this._groupNormView = new Dictionary<string, ICollectionView>();
            // Clearing first keeps repeated calls from duplicating folders.
            this.ListBox_CodeList.Items.Clear();
            RGBTreeViewItem item;
            foreach (var group in _normList.GroupBy(x => x.Group))
            {
                // Folder nodes get a non-null Tag; the click handler uses Tag == null to tell
                // indicator leaf items apart from these folders.
                item = new RGBTreeViewItem() { Tag = "Folder", Header = group.Key };
                // GroupBy yields each key once, so each folder has exactly one view in the
                // dictionary.
                _groupNormView.Add(group.Key, CollectionViewSource.GetDefaultView(group.ToList()));
                item.BindGlobalResource(HeaderedItemsControl.HeaderTemplateProperty, "FolderTemplate");
                item.BindGlobalResource(ItemsControl.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                item.BindGlobalResource(ItemsControl.ItemTemplateProperty, "CodeTemplate");
                item.ItemsSource = _groupNormView[group.Key];
                this.ListBox_CodeList.Items.Add(item);
            }
        }
        #endregion 
        private bool _isLoaded = false;
        void NormEditPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the window re-enters the visual tree; the flag makes sure
            // the tree is built only once.
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
            // Queuing the build on the dispatcher lets the Loaded handler return before the
            // indicator list is fetched and the tree is filled.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadNormConfig();
            }));
        }
        private void ListBox_CodeList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The original source can be a non-UIElement content element, in which case the click
            // is ignored.
            var ele = e.OriginalSource as UIElement;
            if (ele == null)
            {
                return;
            }
            var item = ele.FindFirstParentByType(typeof(TreeViewItem)) as TreeViewItem;
            // Containers generated from an ItemsSource have no Tag, and their Header is the data
            // item itself, here the LotteryDataNorm.
            if (item != null && item.Tag == null && item.Header != null)
            {
                var norm = item.Header as LotteryDataNorm;
                if (norm == null)
                {
                    return;
                }
                var condition = new DataGroupPart_NormCondition(norm, ConditionPresentType.Auto);
                // Only newly added conditions get this hook, so the number selection window opens
                // for them and not for conditions restored from XML.
                condition.Loaded += this.condition_Loaded;
                condition.OnAskDelete += this.condition_OnAskDelete;
                condition.UpdateUIState(2);
                this.WrapPanel_Condition.Children.Add(condition);
                CheckConditionEmpty();

                if (this.WrapPanel_Condition.Children.Count != 0)
                {
                    // Scrolls so that the condition just appended at the end is in view.
                    this.ScrollViewer_Condition.ScrollToRightEnd();
                }
            }
        }
        void condition_Loaded(object sender, RoutedEventArgs e)
        {
            var condition = sender as DataGroupPart_NormCondition;
            if (condition != null)
            {
                // Unhooking first means the number selection window opens only on the control's
                // first load.
                condition.Loaded -= this.condition_Loaded;
                condition.ShowNumberSelectWindow();
            }
        }
        void condition_OnAskDelete(object sender, EventArgs e)
        {
            var condition = sender as DataGroupPart_NormCondition;
            this.WrapPanel_Condition.Children.Remove(condition);
            CheckConditionEmpty();
        }
        private void CheckConditionEmpty()
        {
            if (this.WrapPanel_Condition.Children.Count == 0)
            {
                this.EmptyTip.Visibility = Visibility.Visible;
            }
            else
            {
                this.EmptyTip.Visibility = Visibility.Collapsed;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.TextBox_Name.Text))
            {
                RGBMessageBox.Show("请输入条件名称！");
                this.TextBox_Name.Focus();
                return;
            }
            // A group must combine at least two conditions; with fewer, the dialog stays open and
            // Condition is not touched.
            if (this.WrapPanel_Condition.Children.Count < 2)
            {
                RGBMessageBox.Show("指标组合条件至少需要选择两个条件！");
                return;
            }
            if (this.Condition == null)
            {
                this.Condition = new DataGroupPart_NormGroupCondition();
            }
            this.Condition.ConditionTitle = this.TextBox_Name.Text.Trim();
            // Radio buttons in one panel form a single group, so at most one is checked and its
            // Tag becomes GroupLuoJi.
            foreach (RadioButton rbt in this.WrapPanel_ConditionLuoJi.Children)
            {
                if (rbt.IsChecked == true)
                {
                    this.Condition.GroupLuoJi = (int)rbt.Tag;
                }
            }
            // The element is rebuilt from the controls in display order, so removed conditions are
            // left out and the group loads this new element instead of being edited piece by
            // piece.
            var xml = new XElement("NormGroupCondition");
            foreach (DataGroupPart_NormCondition condition in this.WrapPanel_Condition.Children)
            {
                xml.Add(condition.ToXml());
            }
            this.Condition.LoadXml(xml);
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
