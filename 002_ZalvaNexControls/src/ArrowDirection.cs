/*
 * Lists the four directions an arrow can point: up, down, left and right.
 */
namespace ZalvaNex.Controls
{
    public enum ArrowDirection
    {
        Up,
        Down,
        Left,
        Right,
    }
}
