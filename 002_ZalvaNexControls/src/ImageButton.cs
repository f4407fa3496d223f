/*
 * A Button subclass that adds no members of its own.
 */
using System.Windows.Controls;

namespace ZalvaNex.Controls
{
    public class ImageButton : Button
    {
    }
}
