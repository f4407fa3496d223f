/*
 * Describes a selectable item's display data (icon and header as any object, a text description,
 * and their two visibilities) along with the command members.
 */
using System.Windows;

namespace ZalvaNex.Controls.DataModel
{
    /// <summary>
    /// 选择器的数据模
    /// </summary>
    public interface IItemModel: ICommandItemModel
    {
        object Icon { get; set; }
        object Header { get; set; }
        string Discription { get; set; }
        Visibility IconVisibility { get; set; }
        Visibility HeaderVisibility { get; set; }
    }
}
