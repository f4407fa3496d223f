/*
 * Lists the places an item can occupy in a bar: header, body or tail.
 */
namespace ZalvaNex.Controls
{
    public enum BarItemPostion
    {
        header,
        body,
        tail,
    }
}
