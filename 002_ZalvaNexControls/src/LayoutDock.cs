/*
 * Docking positions: none, each of the four edges, or fill.
 */
namespace ZalvaNex.Controls
{
    public enum LayoutDock
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        Fill,
    }
}
