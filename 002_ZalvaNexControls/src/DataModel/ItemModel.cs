/*
 * Stores an item's icon, header, description, two visibilities, command and command flag in plain
 * fields behind the IItemModel properties. Each setter returns early when the new value equals the
 * stored one. Otherwise it stores the value and calls RaisePropertyChanged, inherited from
 * NotifyPropertyChangedBase, with the property's name, so only real changes are reported.
 */
using System.Windows;
using System.Windows.Input;

namespace ZalvaNex.Controls.DataModel
{
    public class ItemModel:NotifyPropertyChangedBase,IItemModel
    {
        /// <summary>
        /// Uses the header's own text, or an empty string when no header is set, so a null Header
        /// does not throw here.
        /// </summary>
        public override string ToString()
        {
            if (Header != null) return Header.ToString();
            else  return "";
        }

        private object _icon;
        public object Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                // For object-typed fields == compares references, so assigning an equal but
                // separate instance, such as a second boxed 5, still counts as a change and
                // notifies.
                if (_icon == value)
                    return;

                _icon = value;
                this.RaisePropertyChanged("Icon");
            }
        }

        private object _header;
        public object Header
        {
            get
            {
                return _header;
            }
            set
            {
                if (_header == value)
                    return;

                _header = value;
                this.RaisePropertyChanged("Header");
            }
        }

        private string _discription;
        public string Discription
        {
            get
            {
                return _discription;
            }
            set
            {
                // Strings compare by value here, so setting the same text again raises nothing.
                if (_discription == value)
                    return;

                _discription = value;
                this.RaisePropertyChanged("Discription");
            }
        }

        /// <summary>
        /// Starts collapsed, so the icon stays hidden until IconVisibility is set explicitly.
        /// </summary>
        private Visibility _iconVisibility = Visibility.Collapsed;
        /// <summary>
        /// Icon呈现时的可见性
        /// </summary>
        public Visibility IconVisibility
        {
            get
            {
                return _iconVisibility;
            }
            set
            {
                if (_iconVisibility == value)
                    return;

                _iconVisibility = value;
                this.RaisePropertyChanged("IconVisibility");
            }
        }



        /// <summary>
        /// Left at the enum default, Visibility.Visible, so headers show unless hidden, unlike the
        /// icon, which starts collapsed.
        /// </summary>
        private Visibility _headerVisibility;
        /// <summary>
        /// Header呈现时的可见性
        /// </summary>
        public Visibility HeaderVisibility
        {
            get
            {
                return _headerVisibility;
            }
            set
            {
                if (_headerVisibility == value)
                    return;

                _headerVisibility = value;
                this.RaisePropertyChanged("HeaderVisibility");
            }
        }

        private ICommand _command;
        /// <summary>
        /// 选择项的命令
        /// </summary>
        public ICommand Command
        {
            get
            {
                return _command;
            }
            set
            {
                if (_command == value)
                    return;

                _command = value;
                this.RaisePropertyChanged("Command");
            }
        }


        private bool _canExecuteCommand;
        /// <summary>
        /// 是否可以执行命令
        /// </summary>
        public bool CanExecuteCommand
        {
            get
            {
                return _canExecuteCommand;
            }
            set
            {
                // This is only a stored flag; it neither consults Command.CanExecute nor updates
                // when that changes.
                if (_canExecuteCommand == value)
                    return;

                _canExecuteCommand = value;
                this.RaisePropertyChanged("CanExecuteCommand");
            }
        }
    }
}
