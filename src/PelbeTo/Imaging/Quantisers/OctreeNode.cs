/*
 * Forms the nodes of the colour octree. Adding a colour walks down by one bit of each channel per
 * level, creating nodes as needed, and sums the colour into a leaf. Merging folds children into
 * their parent, and palette construction numbers the leaves, which lookups then reach by the same
 * bit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Diagnostics;

namespace PelbeTo.Imaging.Quantisers
{
    public class OctreeNode
    {
        private OctreeNode[] _children;

        private bool _isLeaf;

        /// <summary>
        /// Channel sums and pixel count. Only leaves accumulate these, so an inner node's values
        /// stay zero until it merges.
        /// </summary>
        private long _red;
        private long _green;
        private long _blue;
        private long _pixelCount;

        private int _paletteIndex;

        private static readonly int[] Mask = {0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1};

        public OctreeNode[] Children
        {
            get { return _children; }
        }

        public bool IsLeaf
        {
            get { return _isLeaf; }
            private set { _isLeaf = value; }
        }

        public long ActiveNodesPixelCount
        {
            get
            {
                // Counts pixels in this node and its direct children only; for a parent of leaves
                // this equals its subtree's total.
                return _pixelCount + Children.Where(node => node != null).Sum(node => node._pixelCount);
            }
        }

        public OctreeNode(int level, Octree octree)
        {
            if (level < 0 || level > 7)
            {
                throw new ArgumentOutOfRangeException("level", "The level should be 0 to 7!");    
            }

            // Only nodes built with level 7 start as leaves and count toward Leaves. All other
            // nodes register in their level list so that Palletise can merge them.
            IsLeaf = (level == 7);

            if (IsLeaf)
            {
                octree.Leaves++;
                _children = null;
            }
            else
            {
                octree.Levels[level].Add(this);
                _children = new OctreeNode[8];
            }

        }

        public void AddColour(Color pixel, int level, Octree octree)
        {
            if (IsLeaf)
            {
                _red += pixel.R;
                _green += pixel.G;
                _blue += pixel.B;
                _pixelCount++;
            }
            else
            {
                int i = GetColourIndexAtLevel(ref pixel, level);

                var node = Children[i];
                if (node == null)
                {
                    // The child receives this node's level, not level + 1. That is why leaves
                    // appear at depth eight, the first depth whose constructor level reaches 7.
                    node = new OctreeNode(level, octree);
                    Children[i] = node;
                }
                node.AddColour(pixel, level + 1, octree);
            }

        }

        /// <summary>
        /// Folds every child's sums and count into this node and drops the children. The return
        /// value is the net leaf change, children removed minus the one new leaf, so 3 children
        /// give 2.
        /// </summary>
        public int MergeLeaves()
        {
            _red = _green = _blue = 0;
            int leaves = 0;
            for(int i=0; i<8; i++)
            {
                var node = Children[i];
                if(node != null) 
                {
                    _red += node._red;
                    _green += node._green;
                    _blue += node._blue;
                    _pixelCount += node._pixelCount;
                    leaves++;
                    Children[i] = null;
                }
            }

            IsLeaf = true;

            return leaves - 1;
        }

        public void ConstructPalette(List<Color> palette, ref int paletteIndex)
        {
            if (IsLeaf)
            {
                // Indices follow a depth-first walk in child order. The colour is the integer mean
                // of each channel, e.g. a red sum of 300 over 2 pixels gives 150.
                _paletteIndex = paletteIndex++;
                palette.Add(Color.FromArgb((int)(_red / _pixelCount), (int)(_green / _pixelCount), (int)(_blue / _pixelCount)));
            }
            else
            {
                foreach(var node in Children)
                {
                    if(node != null)
                    {
                        node.ConstructPalette(palette, ref paletteIndex);
                    }
                }
                
            }
        }

        public int GetPaletteIndex(Color colour, int level)
        {
            // Descends along the colour's bit path to a leaf, including a merged one. Only colours
            // added before palettising are sure to find a child at every step.
            int result = _paletteIndex;

            if (!IsLeaf)
            {
                var i = GetColourIndexAtLevel(ref colour, level);
                var child = Children[i];

                Debug.Assert(child != null, "child should never be null");

                result = child.GetPaletteIndex(colour, level + 1);
            }
            
            return result;
        }

        /// <summary>
        /// Finds the index into the Mask array for the give level
        /// R, G, B are bitwise ANd with the mask and a result is concatenated together
        /// Above operation will make a number between 000 and 111
        /// which is used as an index between 0 and 7 in the child nodes
        /// </summary>
        /// <param name="pixel"></param>
        /// <param name="level"></param>
        /// <returns>index of node at this level</returns>
        private static int GetColourIndexAtLevel(ref Color pixel, int level)
        {
            // E.g. at level 0, colour (200, 100, 50) has only red's top bit set, which gives
            // binary 100, child 4.
            return (((pixel.R & Mask[level]) == Mask[level]) ? (1 << 2) : 0) |
                        (((pixel.G & Mask[level]) == Mask[level]) ? (1 << 1) : 0) |
                        (((pixel.B & Mask[level]) == Mask[level]) ? (1 << 0) : 0);
        }
    }
}
