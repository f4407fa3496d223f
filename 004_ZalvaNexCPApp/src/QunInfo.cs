/*
 * Holds one QQ window name, a group or friend name, and raises a property-changed notification
 * when that name really changes. ToString returns the name, so displays without a template show it
 * directly.
 */
using ZalvaNex.Controls.Primitives;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// QQ窗口信息
    /// </summary>
    public class QunInfo : NotifyPropertyChangedObject
    {
        /// <summary>
        /// 名称。可以是QQ群名称，或者QQ好友的名称
        /// </summary>
        private string _name = "";


        /// <summary>
        /// Leaves the name as the empty string set by the field initializer.
        /// </summary>
        public QunInfo()
        {
        }
        public QunInfo(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// 名称。可以是QQ群名称，或者QQ好友的名称
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // An equal value returns early, so setting the same name raises no notification.
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Returns Name as is, which can be null if null was assigned.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
