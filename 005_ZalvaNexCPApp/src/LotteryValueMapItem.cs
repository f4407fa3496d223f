/*
 * Holds a named float value together with a command and a flag for whether that command may run,
 * and orders items by value. Each setter returns early when the new value equals the stored one,
 * so a change notification is raised only for a real change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using ZalvaNex.Controls.DataModel;

namespace ZalvaNex.CP.App
{
    public class LotteryValueMapItem : NotifyPropertyChangedBase, ICommandItemModel, IComparer<LotteryValueMapItem>
    {
        private ICommand _command;
        private bool _canExecuteCommand;
        private float _value;
        private string name;
        public float Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Float equality is exact here, so assigning the same number again raises no
                // notification.
                if(_value == value)
                {
                    return;
                }
                _value = value;
                this.RaisePropertyChanged("Value");
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name == value)
                {
                    return;
                }
                name = value;
                this.RaisePropertyChanged("Name");
            }
        }
        public ICommand Command
        {
            get
            {
                return _command;
            }
            set
            {
                if (_command == value)
                {
                    return;
                }
                _command = value;
                this.RaisePropertyChanged("Command");
            }
        }
        public bool CanExecuteCommand
        {
            get
            {
                return _canExecuteCommand;
            }
            set
            {
                if (_canExecuteCommand == value)
                {
                    return;
                }
                _canExecuteCommand = value;
                this.RaisePropertyChanged("CanExecuteCommand");
            }
        }

        /// <summary>
        /// Orders items by ascending Value: with x.Value 2.5 and y.Value 1.0 it returns 1, so x
        /// sorts after y. A NaN makes both comparisons false, so it counts as equal to every value,
        /// and a null argument throws when Value is read.
        /// </summary>
        public int Compare(LotteryValueMapItem x, LotteryValueMapItem y)
        {
            if (x.Value > y.Value)
            {
                return 1;
            }
            else if (x.Value < y.Value)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
