/*
 * Adds an integer position, Index, to the item contract.
 */
using System;

namespace ZalvaNex.Controls.DataModel
{
    public interface IListItemModel : IItemModel
    {
        int Index { get; set; }
    }
}
