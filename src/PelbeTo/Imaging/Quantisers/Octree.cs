/*
 * Reduces a set of colours to a bounded palette with an octree. Colours are added first. Palletise
 * then merges leaves bottom-up until the count fits and numbers the remaining leaves. Only after
 * that can GetPaletteIndex map a colour to its entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace PelbeTo.Imaging.Quantisers
{
    public class Octree
    {
        /// <summary>
        /// Leaf count, raised by OctreeNode when a leaf is built and lowered by Palletise as nodes
        /// merge.
        /// </summary>
        private int _leaves;
        private List<OctreeNode>[] _levels;
        private OctreeNode _root;

        public int Leaves
        {
            get { return _leaves; }
            set { _leaves = value; }
        }

        public List<OctreeNode>[] Levels
        {
            get { return _levels; }
        }

        public Octree()
        {
            // Nodes take their parent's level, so list k holds the non-leaf nodes at depth k+1,
            // with the root also in list 0. List 6 therefore holds the parents of leaves.
            _levels = new List<OctreeNode>[7];

            for (int i = 0; i < 7; i++)
            {
                _levels[i] = new List<OctreeNode>();
            }

            _root = new OctreeNode(0, this);
        }

        public void AddColour(Color pixel)
        {
            _root.AddColour(pixel, 0, this);
        }

        public List<Color> Palletise(int colourCount)
        {
            int leafLevel = 6;

            while (leafLevel >= 0 && Leaves > colourCount)
            {
                if (_levels[leafLevel].Count > 0)
                {
                    // Least-populated nodes merge first. A fully merged level is cleared, and the
                    // level above is tried next.
                    var nodes = _levels[leafLevel].OrderBy(node => node.ActiveNodesPixelCount);

                    foreach (var node in nodes)
                    {
                        // Merging a node with three leaf children lowers Leaves by two, e.g. from
                        // 300 to 298.
                        Leaves -= node.MergeLeaves();
                        if (Leaves <= colourCount)
                        {
                            break;
                        }
                    }

                    if (Leaves <= colourCount)
                    {
                        break;
                    }

                    _levels[leafLevel].Clear();
                }

                leafLevel--;
            }

            var palette = new List<Color>(Leaves);
            int paletteIndex = 0;
            _root.ConstructPalette(palette, ref paletteIndex);

            return palette;
        }

        public int GetPaletteIndex(Color colour)
        {   
            return _root.GetPaletteIndex(colour, 0);
        }
    }
}
