/*
 * A ListBox subclass that adds no members of its own.
 */
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    public class RGBListBox : ListBox
    {
    }
}
