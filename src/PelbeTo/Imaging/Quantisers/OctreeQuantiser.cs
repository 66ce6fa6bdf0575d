using System;


using System.Drawing;
using System.Drawing.Imaging;

namespace PelbeTo.Imaging.Quantisers
{
    /// <summary>
    /// A 8bpp octree quantisation implementation giving a maximum of 255 colours!
    /// Within the PCX file the last colour is always black (index 255).
    /// This is used to ensure the outer edges of the map are black.
    /// 255 is used as it is the configured alpha transparent colour
    /// </summary>
    public class OctreeQuantiser : Quantiser
    {
        private Octree _octree;

        /// <summary>
        /// range -1, as we always allocate the last colour index for black to ensure that the outer edges
        /// of the map are always black!
        /// </summary>
        private int _maxColours;

        /// <summary>
        /// A value of 256 gives _maxColours 255. That index is kept for black, so the octree fills
        /// at most 254 entries below it.
        /// </summary>
        public OctreeQuantiser(int maxColours) : base(false)
        {
            if (maxColours > 256)
            {
                throw new ArgumentOutOfRangeException("maxColours", maxColours, "The number of colours should be less than or equal to 256");
            }
            _octree = new Octree();
            _maxColours = maxColours - 1;
        }

        protected override void OnInitialQuantisePixel(Color pixel)
        {
            _octree.AddColour(pixel);
        }

        protected override byte OnQuantisePixel(Color pixel)
        {
            // Pixels with alpha 0 always get the reserved black index, whatever their RGB.
            byte colourIndex = (byte)_maxColours; //the last index should be used for black

            if (pixel.A > 0) //colour, not backgound
            {
                colourIndex = (byte)_octree.GetPaletteIndex(pixel);
            }

            return colourIndex;
        }

        protected override ColorPalette OnGetPalette(ColorPalette original)
        {
            // Reducing to _maxColours - 1 leaves keeps every octree entry below the reserved
            // index.
            var palette = _octree.Palletise(_maxColours - 1);

            for (int i = 0; i < palette.Count; i++)
            {
                original.Entries[i] = palette[i];
            }
            // Set last, so the reserved entry is opaque black whatever the original palette held
            // there.
            original.Entries[_maxColours] = Color.FromArgb(255, 0, 0, 0);

            return original;
        }
    }
}
