/*
 * Adds a second settable command to the shared list item model.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ZalvaNex.Controls.DataModel;

namespace ZalvaNex.CP.App
{
    public class ListItemModelExtend : ListItemModel
    {
        public ICommand Command2 { get; set; }
    }
}
