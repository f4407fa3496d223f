/*
 * A WPF editor window for writing, saving and deleting data-norm expressions. On first load it
 * fills helper button panels (constants, functions, number variables, a comma and history
 * offsets), whose clicks splice text into the code box, and it builds a grouped tree of existing
 * norms. Selecting a norm in the tree copies its expression, tip, range and value map into the
 * editor. A dirty flag set by text edits triggers a save prompt before switching to another norm.
 * Save validates the input, checks the code with the norm manager, stores the norm and any value
 * map in the shared static map table, then rebuilds the tree.
 */
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace ZalvaNex.CP.App
{
	/// <summary>
	/// DataNormEditWindow.xaml 的交互逻辑
	/// </summary>
	public partial class DataNormEditWindow : RGBWindow
	{
        /// <summary>
        /// Guards the Loaded handler so the helper buttons are created only once, because WPF can
        /// raise Loaded again when the window re-enters the visual tree.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// 数值映射集合
        /// </summary>
        private ObservableCollection<LotteryValueMapItem> _valueMaps = new ObservableCollection<LotteryValueMapItem>();
		public DataNormEditWindow()
		{
			this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(NormEditPage_Loaded);
		}
      
        void NormEditPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                return;
            }

            _isLoaded = true;

            // Queued on the dispatcher so binding and button creation run after the Loaded event
            // has returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ListBox_Map.ItemsSource = _valueMaps;
                LoadNormConfig();
            }));
        }

        private void LoadNormConfig()
        {
            // Constant keys: a minus sign, a decimal point and the ten digits, each inserted
            // verbatim at the caret.
            List<string> constLists = new List<string>() { "-", ".", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            foreach (var varstr in constLists)
            {
                Button bt = new Button() { Content = varstr, MinWidth = 30 };
                GlobalResourceService.BindGlobalResource(bt, Button.StyleProperty, "Button_Modern");
                bt.Click += new RoutedEventHandler(bt_Click);
                this.WrapPanel_ConstCode.Children.Add(bt);
            }

            // Function buttons hold the NumberFunction object itself as Content, so bt_Click can
            // recognise the type and append parentheses.
            foreach (NumberFunction varFun in NumberFunction.GetFunctions())
            {
                Button bt = new Button() { HorizontalContentAlignment = HorizontalAlignment.Left, Content = varFun, MinWidth = 50 };
                GlobalResourceService.BindGlobalResource(bt, Button.StyleProperty, "Button_Modern");
                bt.Click += new RoutedEventHandler(bt_Click);
                this.WrapPanel_FunctionCode.Children.Add(bt);
            }
            // Variable buttons hold each number info as Content, so the inserted text is whatever
            // its ToString returns.
            foreach (LotteryNumberInfo numberinfo in CoreApp.Current.CurrentLotteryInfo.NumberInfos)
            {
                Button bt = new Button() { Content = numberinfo, MinWidth = 50 };
                GlobalResourceService.BindGlobalResource(bt, Button.StyleProperty, "Button_Modern");
                bt.Click += new RoutedEventHandler(bt_Click);
                this.WrapPanel_VariableCode.Children.Add(bt);
            }
            {
                Button bt = new Button() { Content = " , ", ToolTip = "逗号", MinWidth = 50 };
                GlobalResourceService.BindGlobalResource(bt, Button.StyleProperty, "Button_Modern");
                bt.Click += new RoutedEventHandler(bt_Click);
                this.WrapPanel_AttachCode.Children.Add(bt);
                {
                    // Creates ten offset buttons, "[-1]" through "[-10]". The tooltip explains the
                    // offset: for "[-3]" it says the value is taken from 3 draws earlier. The
                    // tooltips read NumberInfos[0], so at least one number info must exist at this
                    // point.
                    int varNegativeNumber = -1;
                    for (varNegativeNumber = -1; varNegativeNumber >= -10; varNegativeNumber--)
                    {
                        string varStr = "[" + varNegativeNumber.ToString() + "]";
                        bt = new Button()
                        {
                            Content = varStr,
                            ToolTip = "配合变量使用，纵向取值，比如 " + CoreApp.Current.CurrentLotteryInfo.NumberInfos[0].Name + varStr + " 是取 " + CoreApp.Current.CurrentLotteryInfo.NumberInfos[0].Name + " " + Math.Abs(varNegativeNumber) + " 期以前的开奖数据",
                            MinWidth = 50 
                        };
                        GlobalResourceService.BindGlobalResource(bt, Button.StyleProperty, "Button_Modern");
                        bt.Click += new RoutedEventHandler(bt_Click);
                        this.WrapPanel_AttachCode.Children.Add(bt);
                    }
                    // The bare "[]" button lets the user type any offset; bt_Click leaves the
                    // caret between the brackets.
                    bt = new Button()
                    {
                        Content = "[]",
                        ToolTip = "配合变量使用，纵向取值，比如 " + CoreApp.Current.CurrentLotteryInfo.NumberInfos[0].Name + "[-3] 是取 " + CoreApp.Current.CurrentLotteryInfo.NumberInfos[0].Name + " 3 期以前的开奖数据",
                        MinWidth = 50
                    };
                    GlobalResourceService.BindGlobalResource(bt, Button.StyleProperty, "Button_Modern");
                    bt.Click += new RoutedEventHandler(bt_Click);
                    this.WrapPanel_AttachCode.Children.Add(bt);

                    // The empty first entry stands for "no map". The remaining entries are the
                    // names already present in the shared static LotteryDataNorm.Maps table.
                    var mapKeys = new List<string>() { "" };
                    mapKeys.AddRange(LotteryDataNorm.Maps.Keys);
                    ComboBox_ExistingMap.ItemsSource = mapKeys;
                }
                UpdateShowNormList();
            }
        }
        /// <summary>
        /// Norms from the most recent fetch; replaced on every tree rebuild.
        /// </summary>
        private List<LotteryDataNorm> _normList;
        /// <summary>
        /// Maps each group name to a view over that group's norms; the view serves as the folder's
        /// item source.
        /// </summary>
        private Dictionary<string, ICollectionView> _groupExtendNormView;
        /// <summary>
        /// 更新在页面中显示的自动数据走势指标
        /// </summary>
        private void UpdateShowNormList()
        {
            // Rebuilds the tree from scratch: it fetches the list, clears the items and adds one
            // folder per group.
            _normList = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.GetDataNormList();

            _groupExtendNormView = new Dictionary<string, ICollectionView>();
            ListBox_NormList.Items.Clear();
       
            //分组
            foreach (var g in _normList.GroupBy(x => x.Group))
            {
                ZalvaNex.Controls.RGBTreeViewItem foldItem = new Controls.RGBTreeViewItem() { Tag = "Folder", Header = g.Key };
                _groupExtendNormView.Add(g.Key, new ListCollectionView(g.ToList()));
                GlobalResourceService.BindGlobalResource(foldItem, RGBTreeViewItem.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(foldItem, RGBTreeViewItem.ItemTemplateProperty, "NormTemplate");
                foldItem.ItemsSource = _groupExtendNormView[g.Key];
                this.ListBox_NormList.Items.Add(foldItem);
            }
        }

        /// <summary>
        /// Saving always goes through the name prompt, which is prefilled with the current norm's
        /// name.
        /// </summary>
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            SaveAs();
        }
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            Delete();
        }

        /// <summary>
        /// The norm currently shown in the editor. It is null before the first selection and after
        /// a deletion.
        /// </summary>
        private LotteryDataNorm _currentNorm;

        private void ListBox_NormList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Folder items are not LotteryDataNorm, so selecting a folder or reselecting the
            // current norm does nothing.
            LotteryDataNorm norm = ListBox_NormList.SelectedItem as LotteryDataNorm;
            if (norm != null && norm != _currentNorm)
            {
                // With unsaved edits, Yes saves (under the current name, or through the prompt if
                // no norm is chosen) and switches only if the save succeeds. No discards the edits
                // and switches. Cancel or a failed save reselects the previous norm. After No, the
                // trailing else also runs, but _currentNorm is already the new norm, so it
                // reselects that same item.
                if (_hasCodeChanged)
                {
                    RGBMesResult res = RGBMessageBox.Show("检测到指标代码有改动，是否要保存？", "确认提示", this, RGBMesType.Ask, RGBMesButtons.YesNoCancel);
                    if (res == RGBMesResult.No)
                    {
                        ApplyCurrentNormCode(norm);
                    }
                    if (res == RGBMesResult.Yes)
                    {      
                        if (_currentNorm != null ? Save(_currentNorm.Name) : SaveAs())
                        {
                            ApplyCurrentNormCode(norm);
                        }
                        else
                        {
                            TreeViewHelper.SelectItem(ListBox_NormList, _currentNorm);
                        }
                    }
                    else
                    {
                        TreeViewHelper.SelectItem(ListBox_NormList, _currentNorm);
                    }
                }
                else
                {
                    ApplyCurrentNormCode(norm);
                }
            }
        }

        /// <summary>
        /// 应用当前数据指标代码到界面
        /// </summary>
        private void ApplyCurrentNormCode(LotteryDataNorm norm)
        {
            // SelectionChanged is detached while the combo text is set, so that filling the editor
            // from this norm does not run the handler that clears and reloads the map rows.
            _currentNorm = norm;
            _valueMaps.Clear();
            ComboBox_ExistingMap.SelectionChanged -= ComboBox_ExistingMap_SelectionChanged;
            if (_currentNorm != null)
            {            
                // Stored expressions contain no spaces because Save strips them. Padding
                // parentheses and commas makes the code readable: for example, "f(a,b)" is shown
                // as "f( a , b )".
                TextBox_NormCode.Text = _currentNorm.Expression.Replace("(", "( ").Replace(")", " )").Replace(",", " , ");
                TextBox_NormTip.Text = _currentNorm.Tip == null ? "" : _currentNorm.Tip;
                NumberEditor_MaxValue.Value = _currentNorm.MaxValue;
                NumberEditor_MinValue.Value = _currentNorm.MinValue;
                if(_currentNorm.Map != null)
                {
                    ComboBox_ExistingMap.Text = _currentNorm.MapName;
                    foreach(var pair in _currentNorm.Map)
                    {
                        var item = new LotteryValueMapItem();
                        item.Value = pair.Key;
                        item.Name = pair.Value;
                        item.CanExecuteCommand = true;
                        item.Command = new ActionCommand(RemoveMapCallBack);
                        _valueMaps.Add(item);
                    }
                }
                else
                {
                    ComboBox_ExistingMap.Text = "";
                }
            }
            else
            {
                ComboBox_ExistingMap.Text = "";
                TextBox_NormCode.Text = "";
                TextBox_NormTip.Text = "";
            }
            ComboBox_ExistingMap.SelectionChanged += ComboBox_ExistingMap_SelectionChanged;
            //代码改变
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _hasCodeChanged = false;
            }));
        }


        #region 代码编辑器和助手

        /// <summary>
        /// 指示代码是否有改动，改动后保存时将提醒保存
        /// </summary>
        private bool _hasCodeChanged;
        /// <summary>
        /// 当数据指标代码改动时
        /// </summary>
        private void TextBox_NormCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change marks the code as dirty, including text inserted by the helper buttons.
            _hasCodeChanged = true;
        }

        /// <summary>
        /// 保存数据指标
        /// </summary>
       
        private bool Save(string name)
        {
            // A negative service state blocks saving and opens ServiceBuyWindow as a modal child
            // instead.
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState < 0)
            {
                Window win = new ZalvaNex.CP.App.ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return false;
            }

            //保存前检测
            if (string.IsNullOrWhiteSpace(TextBox_NormCode.Text))
            {
                RGBMessageBox.Show("指标代码不能为空！", "错误提示", this, RGBMesType.Error, RGBMesButtons.None);
                this.TextBox_NormCode.Focus();
                return false;
            }
            // NaN in either editor is treated as no value entered.
            if (double.IsNaN(NumberEditor_MaxValue.Value) || double.IsNaN(NumberEditor_MinValue.Value))
            {
                RGBMessageBox.Show("必须输入指标的最大值最小值。", "错误提示", this, RGBMesType.Error, RGBMesButtons.None);
                this.NumberEditor_MinValue.Focus();
                return false;
            }           
            // The minimum must be strictly below the maximum, so equal values such as 5 and 5 are
            // rejected.
            if (NumberEditor_MinValue.Value >= NumberEditor_MaxValue.Value)
            {
                RGBMessageBox.Show("指标的最大值应该大于指标的最小值。", "错误提示", this, RGBMesType.Error, RGBMesButtons.None);
                this.NumberEditor_MinValue.Focus();
                return false;
            }

            // SaveAs already rejects blank names; this check covers the direct Save call made from
            // the switch prompt.
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // Map rows are stored under the combo's name in the shared table, so a name is
            // required whenever rows exist.
            if (_valueMaps.Count != 0 && string.IsNullOrWhiteSpace(ComboBox_ExistingMap.Text))
            {
                RGBMessageBox.Show("数值映射不为空时，需要指定映射名称。", "错误提示", this, RGBMesType.Error, RGBMesButtons.None);
                this.ComboBox_ExistingMap.Focus();
                return false;
            }
           

            // A result above zero passes the check, and a result of 2 means another norm already
            // uses the name, which needs confirmation to overwrite. On failure, Data (or Remarks
            // if Data is null) holds the message. On success, Data may carry a list of dependency
            // norm names.
            var res = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.CheckNormCode(TextBox_NormCode.Text.Trim(), name);
            if (res.Result > 0)
            {
                if (res.Result == 2)
                {
                    RGBMesResult dg = RGBMessageBox.Show("此名称已被其他数据指标使用，要覆盖保存吗", "确认提示", this, RGBMesType.Ask, RGBMesButtons.OKCancel);
                    if (dg != RGBMesResult.OK)
                    {
                        return false;
                    }
                }

                LotteryDataNorm norm = new LotteryDataNorm(name);
                // Removes every space; ApplyCurrentNormCode adds spacing back when the norm is
                // displayed again.
                norm.Expression = TextBox_NormCode.Text.Replace(" ", "");
                norm.MaxValue = (float)this.NumberEditor_MaxValue.Value;
                norm.MinValue = (float)this.NumberEditor_MinValue.Value;
                norm.Tip = string.IsNullOrWhiteSpace(TextBox_NormTip.Text) ? null : TextBox_NormTip.Text.Trim();
                if(_valueMaps.Count != 0)
                {
                    norm.MapName = ComboBox_ExistingMap.Text.Trim();
                    var map = new Dictionary<float, string>();
                    // If two rows share a Value, the later row wins, and a null name is stored as
                    // "". Assigning into LotteryDataNorm.Maps replaces any map already stored
                    // under this name.
                    foreach (var item in _valueMaps)
                        map[item.Value] = item.Name ?? "";
                    LotteryDataNorm.Maps[norm.MapName] = map;
                }
                List<string> dependencyNormNames = res.Data as List<string>;
                if (dependencyNormNames != null)
                {
                    norm.DependencyNormNames = dependencyNormNames;
                }
                // Every norm saved here goes into the custom group with Index int.MaxValue and an
                // empty FN list.
                norm.Group = "自定义系列";
                norm.Index = int.MaxValue;
                norm.FN = new List<float>();
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.SaveNorm(norm);
                _hasCodeChanged = false;
                // The tree is rebuilt before the saved norm is selected. Because _hasCodeChanged
                // is already false, any resulting selection change applies the norm without a save
                // prompt.
                UpdateShowNormList();
                TreeViewHelper.SelectItem(ListBox_NormList, norm);
                RGBMessageBox.Show("指标保存成功", "信息提示", this, RGBMesType.Information, RGBMesButtons.None);
                return true;
            }
            else
            {
                RGBMessageBox.Show(res.Data != null ? res.Data.ToString() : res.Remarks, res.Remarks, this, RGBMesType.Error, RGBMesButtons.None);
                return false;
            }
        }
        /// <summary>
        /// 保存并且提示用户输入自定义名称
        /// </summary>
        private bool SaveAs()
        {
            // Cancelling or entering a blank name returns false, which the selection handler
            // treats as a failed save.
            string name = AskTextWindow.Show("输入指标名称", "", _currentNorm == null ? "" : _currentNorm.Name, null,this);
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            return Save(name);
        }
        /// <summary>删除数据指标
        /// 
        /// </summary>
        private void Delete()
        {
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState < 0)
            {
                Window win = new ZalvaNex.CP.App.ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            // The messages here are shown with a null owner, unlike those in Save.
            if (_currentNorm == null)
            {
                RGBMessageBox.Show("请先选择要删除的指标！", "信息提示", null, RGBMesType.None, RGBMesButtons.None);
                return;
            }
            RGBMesResult res = RGBMessageBox.Show("确定要删除指标《" + _currentNorm.Name + "》吗？", "信息提示", null, RGBMesType.Warning, RGBMesButtons.OKCancel);
            if (res != RGBMesResult.OK)
            {
                return;
            }
            // A result of 1 means the norm was deleted, and Remarks is shown in either case. On
            // success the tree is rebuilt and _currentNorm is cleared, but the editor fields keep
            // their text.
            ObjectResult message = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.DeleteNorm(_currentNorm);
            RGBMessageBox.Show(message.Remarks, "信息提示", null, message.Result == 1 ? RGBMesType.Information : RGBMesType.Error, RGBMesButtons.None);
            if (message.Result == 1)
            {
                UpdateShowNormList();
                _currentNorm = null;
            }
        }


        /// <summary>
        /// 点击代码助手按钮时，将对应代码插入到编辑器的光标处
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bt_Click(object sender, RoutedEventArgs e)
        {
            // Functions insert "Name(  )"; every other button inserts its Content text.
            Button bt = sender as Button;
            string str = this.TextBox_NormCode.Text;
            string str2 = null;
            if (bt.Content is NumberFunction)
            {
                str2 = bt.Content.ToString() + "(  )";
            }
            else
            {
                str2 = bt.Content.ToString();
            }


            int StartIndex = TextBox_NormCode.SelectionStart;
            int Length = TextBox_NormCode.SelectionLength;

            // Removing the selection and then inserting at SelectionStart replaces the highlighted
            // text. With "abc", the caret after "b" and no selection, pressing "5" gives "ab5c"
            // with the caret after the 5.
            str = str.Remove(StartIndex, Length);
            str = str.Insert(StartIndex, str2);
            this.TextBox_NormCode.Text = str;
            // For a function, Length minus 2 puts the caret between the two spaces: "f(  )"
            // inserted at position 0 has length 5, so the caret lands at 3. For "[]", Length minus
            // 1 puts it between the brackets.
            if (bt.Content is NumberFunction)
            {
                this.TextBox_NormCode.Select(StartIndex + str2.Length - 2, 0);
            }
            else if (bt.Content.ToString() == "[]")
            {
                this.TextBox_NormCode.Select(StartIndex + str2.Length - 1, 0);
            }
            else
            {
                this.TextBox_NormCode.Select(StartIndex + str2.Length, 0);
            }
            this.TextBox_NormCode.Focus();
        }
        #endregion        

        #region 数值映射
        /// <summary>
        /// 添加数值映射项
        /// </summary>
        private void Button_Add_Click(object sender, RoutedEventArgs e)
        {
            // Adds a row with default value and name, wired to the shared removal command.
            var item = new LotteryValueMapItem();
            item.CanExecuteCommand = true;
            item.Command = new ActionCommand(RemoveMapCallBack);
            _valueMaps.Add(item);
        }

        /// <summary>
        /// The command parameter is the row itself; any other parameter is ignored.
        /// </summary>
        private void RemoveMapCallBack(object p)
        {
            var item = p as LotteryValueMapItem;
            if (item == null)
            {
                return;
            }
            _valueMaps.Remove(item);
        }

        #endregion

        private void ComboBox_ExistingMap_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a map replaces the rows with fresh copies of that map's pairs, and the empty
            // entry leaves no rows. The name is looked up in LotteryDataNorm.Maps, whose keys
            // filled the combo at load time.
            _valueMaps.Clear();
            if (ComboBox_ExistingMap.SelectedItem != null)
            {
                string str = ComboBox_ExistingMap.SelectedItem.ToString();
                if (!string.IsNullOrWhiteSpace(str))
                {
                    foreach (var pair in LotteryDataNorm.Maps[str])
                    {
                        var item = new LotteryValueMapItem();
                        item.Value = pair.Key;
                        item.Name = pair.Value;
                        item.CanExecuteCommand = true;
                        item.Command = new ActionCommand(RemoveMapCallBack);
                        _valueMaps.Add(item);
                    }
                }
            }
        }
    }
}
