/*
 * Node of a linked grid of float values, where Prev/Next links move along y and Left/Right links
 * move along x. The indexers reach a neighbour a given number of steps away by walking those
 * links, and return NaN as soon as a link is missing instead of throwing.
 */
namespace ZalvaNex.DataEngine
{
    public class DataVector
    {
        public DataVector()
        {
            // NaN marks an unset value, matching what the indexers return for an unreachable
            // neighbour.
            Value = float.NaN;
        }

        /// <summary>
        /// Walks yIndex Next links when positive or -yIndex Prev links when negative; for example
        /// this[2] is Next.Next.Value, or NaN if either link is null.
        /// </summary>
        public float this[int yIndex]
        {
            get
            {
                if (yIndex == 0) return Value;
                else
                {
                    DataVector temp = this;
                    if (yIndex > 0)
                    {
                        while (yIndex != 0)
                        {
                            yIndex--;
                            temp = temp.NextDataVector;
                            if (temp == null) return float.NaN;
                        }
                        return temp.Value;
                    }
                    else
                    {
                        while (yIndex != 0)
                        {
                            yIndex++;
                            temp = temp.PrevDataVector;
                            if (temp == null) return float.NaN;
                        }
                        return temp.Value;
                    }
                }
            }
        }
        /// <summary>
        /// Moves xIndex steps along Right or Left first, then hands yIndex to the single-index
        /// indexer on the reached node, so this[-1, 1] reads Left.Next.Value.
        /// </summary>
        public float this[int xIndex, int yIndex]
        {
            get
            {
                if (xIndex == 0) return this[yIndex];
                else
                {
                    DataVector temp = this;
                    if (xIndex > 0)
                    {
                        while (xIndex != 0)
                        {
                            xIndex--;
                            temp = temp.RightDataVector;
                            if (temp == null) return float.NaN;
                        }
                    }
                    else
                    {
                        while (xIndex != 0)
                        {
                            xIndex++;
                            temp = temp.LeftDataVector;
                            if (temp == null) return float.NaN;
                        }
                    }
                    return temp[yIndex];
                }
            }
        }
        public float Value { get; set; }
        public DataVector LeftDataVector { get; set; }
        public DataVector RightDataVector { get; set; }
        public DataVector PrevDataVector { get; set; }
        public DataVector NextDataVector { get; set; }
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
