/*
 * Declares the command an item carries, plus a separate settable flag that says whether it may
 * run.
 */
using System.Windows.Input;

namespace ZalvaNex.Controls.DataModel
{
    public interface ICommandItemModel
    {
        /// <summary>
        /// 选择项的命令
        /// </summary>
         ICommand Command { get; set; }
        /// <summary>
        /// 是否可以执行命令
        /// </summary>
         bool CanExecuteCommand { get; set; }
    }
}
