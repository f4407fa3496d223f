/*
 * Provides a WPF condition panel whose filter expression is the user's text, wrapped in 不(...)
 * when the negation checkbox is ticked, along with a list of condition names that text depends on.
 * ToXml and LoadXml carry the title, text, dependency list and both checkbox states through one
 * XML element, and LoadXml takes a Name attribute as the title when ConditionTitle is absent.
 * Editing goes through a modal ExtendConditionEditWindow that is handed this control, and the
 * close button only raises OnAskDelete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using ZalvaNex.CP.App.Filter;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 扩展条件控件
    /// </summary>
    public partial class DataGroupPart_ExtendCondition : UserControl, IGroupCondition
    {
        /// <summary>
        /// Name of the XML element produced by ToXml.
        /// </summary>
        public const string EXTEND_CONDITION = "Extend_Condition";
        public DataGroupPart_ExtendCondition()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 是否可以编辑条件
        /// </summary>
        public bool CanConditionEdit
        {
            get
            {
                return this.EditButton.Visibility == Visibility.Visible;
            }
            set
            {
                this.EditButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 是否可以删除条件
        /// </summary>
        public bool CanConditionDelete
        {
            get
            {
                return this.CloseButton.Visibility == Visibility.Visible;
            }
            set
            {
                this.CloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 条件标题
        /// </summary>
        public string ConditionTitle
        {
            get { return this.CheckBox_IsConditionEnabled.Content != null ? this.CheckBox_IsConditionEnabled.Content.ToString() : null; }
            set { this.CheckBox_IsConditionEnabled.Content = value; }
        }
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsConditionEnabled
        {
            // Reading IsChecked.Value requires the checkbox to hold true or false rather than
            // null.
            get { return this.CheckBox_IsConditionEnabled.IsChecked.Value; }
            set { this.CheckBox_IsConditionEnabled.IsChecked = value; }
        }
        public bool TheNot
        {
            // Same rule as IsConditionEnabled: the negation checkbox must not be in the null state
            // when read.
            get { return this.CheckBox_TheNot.IsChecked.Value; }
            set { this.CheckBox_TheNot.IsChecked = value; }
        }
        public string Value
        {
            get
            {
                return this.TextEditor_Value.Text;
            }
            set
            {
                if (value == this.TextEditor_Value.Text) return;
                this.TextEditor_Value.Text = value;
            }
        }
        /// <summary>
        /// Computed on every read with no cache; for example Value "A&gt;3" with TheNot set gives
        /// 不(A&gt;3), and with TheNot cleared gives A&gt;3 unchanged.
        /// </summary>
        public string Expression
        {
            get
            {
                return TheNot ? "不(" + Value + ")" : Value;
            }
        }

        /// <summary>
        /// 该值依赖于的条件名
        /// </summary>
        public List<string> DependencyNormNames { get; set; }

        public event EventHandler OnAskDelete;

        public override string ToString()
        {
            return ConditionTitle;
        }
        /// <summary>
        /// DependencyNormNames is stored as a single comma-joined attribute that LoadXml splits
        /// back on commas with empty entries dropped, so a name cannot itself contain a comma and
        /// survive the round trip.
        /// </summary>
        public XElement ToXml()
        {
            XElement xml = new XElement(EXTEND_CONDITION,
                new XAttribute("ConditionTitle", ConditionTitle),
                new XAttribute("Value", Value),
                new XAttribute("DependencyNormNames", DependencyNormNames.ToSplitString(",")),
                new XAttribute("IsConditionEnabled", IsConditionEnabled.ToString()),
                new XAttribute("TheNot", TheNot.ToString()));
            return xml;
        }

        /// <summary>
        /// The title falls back to the Name attribute. Value and DependencyNormNames are read
        /// directly, so both attributes must be present, while either flag keeps its current state
        /// when its attribute is missing.
        /// </summary>
        public void LoadXml(XElement xml)
        {
            var xa = xml.Attribute("ConditionTitle");
            if (xa == null)
            {
                xa = xml.Attribute("Name");
            }
            ConditionTitle = xa.Value;
            Value = xml.Attribute("Value").Value;
            DependencyNormNames = xml.Attribute("DependencyNormNames").Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            xa = xml.Attribute("IsConditionEnabled");
            if (xa != null)
            {
                IsConditionEnabled = Convert.ToBoolean(xa.Value);
            }
            xa = xml.Attribute("TheNot");
            if (xa != null)
            {
                TheNot = Convert.ToBoolean(xa.Value);
            }
        }

        /// <summary>
        /// Opens the editor centred over this control's window, passing this control and null, and
        /// returns only after the window closes.
        /// </summary>
        public void EditCode()
        {
            ExtendConditionEditWindow window = new ExtendConditionEditWindow(this, null);
            window.Owner = Window.GetWindow(this);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        private void EditButton_Click_1(object sender, RoutedEventArgs e)
        {
            EditCode();
        }

        /// <summary>
        /// Raises OnAskDelete when there is a subscriber; what deletion means is decided by the
        /// owner.
        /// </summary>
        private void CloseButton_Click_1(object sender, RoutedEventArgs e)
        {
            if (OnAskDelete != null)
            {
                OnAskDelete(this, new EventArgs());
            }
        }
    }
}
