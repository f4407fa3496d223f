/*
 * Provides a dialog for writing an extended condition, meaning a name plus a code expression, with
 * clickable palettes that insert code pieces into the code box. When the window loads,
 * LoadNormConfig builds buttons for constants, functions, the play type's number variables and
 * index suffixes. It then fills a grouped tree of norms that pass the play-type check. Button
 * clicks and tree clicks both replace the code box's selection with the chosen text and move the
 * caret. OK runs CheckCode, which validates the name and code, creates or updates Condition, and
 * only then sets DialogResult so the caller can read Condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App {
    public partial class ExtendConditionEditWindow : RGBWindow {

        /// <summary>
        /// Every other constructor chains here, so the XAML controls exist before they fill the
        /// text boxes.
        /// </summary>
        public ExtendConditionEditWindow() {
            this.InitializeComponent();
            // Palette building is tied to Loaded rather than done here, because CurrentPlayType is
            // only set after this constructor returns.
            this.Loaded += NormEditPage_Loaded;
        }

        private bool _isLoaded;
        /// <summary>
        /// Receives the trimmed name and the Condition being edited, which is null for a new one,
        /// and returns false when the name is already taken.
        /// </summary>
        private Func<string, DataGroupPart_ExtendCondition, bool> _checkNameFunc;


        /// <summary>
        /// Edit mode: the text boxes start from the given condition, and CheckCode later updates
        /// that same object in place.
        /// </summary>
        public ExtendConditionEditWindow(LotteryPlayType playType, DataGroupPart_ExtendCondition condition, Func<string, DataGroupPart_ExtendCondition, bool> checkNameFunc = null)
            : this() {
            CurrentPlayType = playType;
            _checkNameFunc = checkNameFunc;
            Condition = condition;
            if (Condition != null) {
                TextBox_Name.Text = Condition.ConditionTitle == null ? "" : condition.ConditionTitle.ToString();
                TextBox_Code.Text = Condition.Value;
            }
        }

        /// <summary>
        /// Prefill mode: Condition stays null until CheckCode succeeds and creates a new one for
        /// CurrentPlayType.
        /// </summary>
        public ExtendConditionEditWindow(LotteryPlayType playType, string code, string name, Func<string, DataGroupPart_ExtendCondition, bool> checkNameFunc = null)
            : this() {
            CurrentPlayType = playType;
            _checkNameFunc = checkNameFunc;
            TextBox_Name.Text = name == null ? "" : name;
            TextBox_Code.Text = code == null ? "" : code;
        }

        public LotteryPlayType CurrentPlayType { get; private set; }
        public DataGroupPart_ExtendCondition Condition { get; private set; }

        /// <summary>
        /// Each button's Content is the value that bt_Click inserts, so the content must print as
        /// valid code through ToString.
        /// </summary>
        private void LoadNormConfig() {
            foreach (string a in new List<string>() { "-", ".", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" }) {
                var btn_const = new Button() { Content = a, MinWidth = 30 };
                GlobalResourceService.BindGlobalResource(btn_const, Button.StyleProperty, "Button_Modern");
                btn_const.Click += bt_Click;
                WrapPanel_ConstCode.Children.Add(btn_const);
            }
            foreach (NumberFunction item in NumberFunction.GetFunctions()) {
                var btn_fun = new Button() { HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, Content = item, MinWidth = 50 };
                GlobalResourceService.BindGlobalResource(btn_fun, Button.StyleProperty, "Button_Modern");
                btn_fun.Click += bt_Click;
                WrapPanel_FunctionCode.Children.Add(btn_fun);
            }
            // NumberIndexs are positions into the current lottery's NumberInfos, so only the
            // numbers used by this play type get variable buttons.
            foreach (int item in CurrentPlayType.NumberIndexs) {
                LotteryNumberInfo num = CoreApp.Current.CurrentLotteryInfo.NumberInfos[item];
                var btn = new Button() { Content = num, MinWidth = 50 };
                GlobalResourceService.BindGlobalResource(btn, Button.StyleProperty, "Button_Modern");
                btn.Click += bt_Click;
                WrapPanel_VariableCode.Children.Add(btn);
            }

            var bt_attach = new Button() { Content = " , ", ToolTip = "逗号", MinWidth = 50 };
            GlobalResourceService.BindGlobalResource(bt_attach, Button.StyleProperty, "Button_Modern");
            bt_attach.Click += bt_Click;
            WrapPanel_AttachCode.Children.Add(bt_attach);
            // Adds ten buttons, from "[-1]" down to "[-10]", which are suffixes placed after a
            // variable to read earlier draws.
            for (int i = -1; i >= -10; i--) {
                string index = "[" + i.ToString() + "]";
                bt_attach = new Button();
                bt_attach.Content = index;
                bt_attach.ToolTip = "配合变量使用，纵向取值，比如 " + CoreApp.Current.CurrentLotteryInfo.NumberInfos[0].Name + index + " 是取 " + CoreApp.Current.CurrentLotteryInfo.NumberInfos[0].Name + " " + Math.Abs(i).ToString() + " 期以前的开奖数据";
                bt_attach.MinWidth = 50;
                GlobalResourceService.BindGlobalResource(bt_attach, Button.StyleProperty, "Button_Modern");
                bt_attach.Click += bt_Click;
                WrapPanel_AttachCode.Children.Add(bt_attach);
            }
            var bt_None = new Button();
            bt_None.Content = "[]";
            bt_None.ToolTip = "配合变量使用，纵向取值，比如 " + CoreApp.Current.CurrentLotteryInfo.NumberInfos[0].Name + "[-3] 是取 " + CoreApp.Current.CurrentLotteryInfo.NumberInfos[0].Name + " 3 期以前的开奖数据";
            bt_None.MinWidth = 50;
            // The "[]" button goes through the same styling and click wiring as the index buttons;
            // bt_Click puts the caret between its brackets.
            bt_attach = bt_None;
            GlobalResourceService.BindGlobalResource(bt_attach, Button.StyleProperty, "Button_Modern");
            bt_attach.Click += bt_Click;
            WrapPanel_AttachCode.Children.Add(bt_attach);
            UpdateShowNormList();
        }

        private Dictionary<string, System.ComponentModel.ICollectionView> _groupNormView;
        private List<LotteryDataNorm> _normList;
        /// <summary>
        /// Rebuilds the norm tree from scratch with one folder node per norm Group, each backed by
        /// a default collection view of that group's norms.
        /// </summary>
        private void UpdateShowNormList() {
            var normList = CoreApp.CurApp.CurClient.NormManager.GetDataNormList();
            _normList = new List<LotteryDataNorm>(normList.Count);
            //筛选
            foreach (var item in normList) {
                // The double negation keeps a norm only when CheckNormForPlayType returns Result
                // 1.
                if (!(CoreApp.CurApp.CurClient.NormManager.CheckNormForPlayType(item, CurrentPlayType).Result != 1)) {
                    _normList.Add(item);
                }
            }
            _groupNormView = new Dictionary<string, System.ComponentModel.ICollectionView>();
            this.ListBox_CodeList.Items.Clear();
            foreach (var group in this._normList.GroupBy(x => x.Group)) {
                // Tag "Folder" marks group nodes, and the mouse handler skips any node whose Tag
                // is set, so clicking a folder inserts nothing.
                var child_item = new RGBTreeViewItem() { Tag = "Folder", Header = group.Key };
                _groupNormView.Add(group.Key, System.Windows.Data.CollectionViewSource.GetDefaultView(group.ToList()));
                GlobalResourceService.BindGlobalResource(child_item, RGBTreeViewItem.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(child_item, RGBTreeViewItem.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                GlobalResourceService.BindGlobalResource(child_item, RGBTreeViewItem.ItemTemplateProperty, "CodeTemplate");
                child_item.ItemsSource = _groupNormView[group.Key];
                this.ListBox_CodeList.Items.Add(child_item);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: empty name, empty code, name taken, then code validity.
        /// Each failure shows a message, focuses the field where relevant and returns false without
        /// touching Condition.
        /// </summary>
        private bool CheckCode() {
            if (string.IsNullOrWhiteSpace(this.TextBox_Name.Text)) {
                RGBMessageBox.Show("条件名称不能为空！", "错误提示", this, RGBMesType.Error, RGBMesButtons.按钮_确定);
                TextBox_Name.Focus();
                return false;
            }
            if (string.IsNullOrWhiteSpace(this.TextBox_Code.Text)) {
                RGBMessageBox.Show("条件代码不能为空！", "错误提示", this, RGBMesType.Error, RGBMesButtons.按钮_确定);
                TextBox_Code.Focus();
                return false;
            }
            if (_checkNameFunc != null && !_checkNameFunc(TextBox_Name.Text.Trim(), this.Condition)) {
                RGBMessageBox.Show("此条件名称已被使用，请换另一个名称！", "错误提示", this, RGBMesType.Error, RGBMesButtons.按钮_确定);
                TextBox_Name.Focus();
                return false;
            }
            // Result 1 means the code is valid. In that case Data is expected to hold the names of
            // the norms the code depends on.
            var result = CoreApp.CurApp.CurClient.NormManager.CheckNormCode(TextBox_Code.Text.Trim(), null);
            if (result.Result == 1) {
                if (Condition == null) {
                    Condition = new DataGroupPart_ExtendCondition(CurrentPlayType);
                }
                Condition.ConditionTitle = TextBox_Name.Text.Trim();
                Condition.Value = TextBox_Code.Text.Trim();
                // If Data is not a List<string>, the cast gives null and DependencyNormNames is
                // cleared.
                Condition.DependencyNormNames = result.Data as List<string>;
                return true;
            } else {
                // Shows Data as the message body when present, otherwise Remarks, with Remarks as
                // the title.
                RGBMessageBox.Show(result.Data != null ? result.Data.ToString() : result.Remarks, result.Remarks, this, RGBMesType.Error, RGBMesButtons.按钮_确定);
                return false;
            }
        }

        private void NormEditPage_Loaded(object sender, RoutedEventArgs e) {
            // Loaded can fire more than once, for example when the window is re-attached, and the
            // flag keeps the palettes from being added twice.
            if (_isLoaded) {
                return;
            }
            _isLoaded = true;
            // BeginInvoke defers building until the dispatcher processes the queued call, so the
            // window can render first.
            this.Dispatcher.BeginInvoke(new Action(() => {
                LoadNormConfig();
            }));
        }

        /// <summary>
        /// 在代码面版上单击时,加入选择的号码代码到编辑面版
        /// </summary> 

        private void ListBox_CodeList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Clicks land on inner visuals of a row, so the code walks up the tree to the owning
            // TreeViewItem.
            var obj = e.OriginalSource as UIElement;
            if (obj == null) { return; }
            var item = obj.FindFirstParentByType(typeof(TreeViewItem)) as TreeViewItem;
            // Only child rows qualify, meaning rows with no Tag and a non-null Header.
            if (item != null && item.Tag == null && item.Header != null) {
                string code = TextBox_Code.Text;
                string str = null;
                if (item.Header is NumberFunction) {
                    str = item.Header.ToString() + "(  )";
                } else {
                    str = item.Header.ToString();
                }
                int start = this.TextBox_Code.SelectionStart;
                int length = this.TextBox_Code.SelectionLength;
                // Remove then Insert replaces the current selection; with no selection, length is
                // 0 and the text is just inserted at the caret.
                code = code.Remove(start, length);
                code = code.Insert(start, str);
                TextBox_Code.Text = code;
                if (item.Header is NumberFunction) {
                    // For a function the caret lands between the two spaces of "(  )". Example:
                    // inserting "Sum(  )" (7 chars) at 2 puts the caret at 2+7-2=7.
                    this.TextBox_Code.Select(start + str.Length - 2, 0);
                } else {
                    this.TextBox_Code.Select(start + str.Length, 0);
                }
                this.TextBox_Code.Focus();
            }
        }

        /// <summary>
        /// Shared handler for every palette button; it uses the same replace-selection logic as the
        /// tree handler.
        /// </summary>
        private void bt_Click(object sender, RoutedEventArgs e) {
            Button b = sender as Button;
            string code = TextBox_Code.Text;
            string str = null;
            if (b.Content is NumberFunction) {
                str = b.Content.ToString() + "(  )";
            } else {
                str = b.Content.ToString();
            }
            int start = this.TextBox_Code.SelectionStart;
            int length = this.TextBox_Code.SelectionLength;
            code = code.Remove(start, length);
            code = code.Insert(start, str);
            TextBox_Code.Text = code;
            if (b.Content is NumberFunction) {
                this.TextBox_Code.Select(start + str.Length - 2, 0);
            } else if (b.Content.ToString() == "[]") {
                // Puts the caret between the brackets of "[]" so the user can type an offset
                // straight away.
                this.TextBox_Code.Select(start + str.Length - 1, 0);
            } else {
                this.TextBox_Code.Select(start + str.Length, 0);
            }
            this.TextBox_Code.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            // An invalid entry leaves the dialog open. Setting DialogResult closes a window shown
            // with ShowDialog.
            if (CheckCode()) {
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult to false closes the dialog; any Condition object passed in was
            // not changed by this window unless CheckCode had already succeeded.
            this.DialogResult = false;
        }
    }
}
