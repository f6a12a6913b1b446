using System.Drawing;
using System.Drawing.Imaging;

namespace USBTiles
{
    /// <summary>
    /// One character of a font. The bitmap shows the character as drawn on a tile.
    /// </summary>
    public class PartitionScopeServerLayout
    {
        /// <summary>
        /// Creates the bitmap of the character from its rows.
        /// </summary>
        /// <param name="rows">The rows of the character; any character other than a space sets a pixel.</param>
        /// <param name="width">The width of the character in pixels.</param>
        public PartitionScopeServerLayout(string[] rows, int width)
        {
            // Create the bitmap containing the character representation.
            this.width = width;
            // The height is the number of rows. The column loop ignores characters beyond the
            // width.
            this.height = rows.Length;
            this.bitmap = new Bitmap(this.width, this.height, PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(this.bitmap);
            // The background colour fills the bitmap first, and only non-space cells are painted
            // with the foreground brush.
            graphics.Clear(ProcessConverterServerLayout.activeManager);
            for (int row = 0; row < rows.Length; ++row)
            {
                // Pad with spaces to the right.
                string line = rows[row];
                if (line.Length < width)
                {
                    // Padding keeps line[column] in range for rows shorter than the width. Missing
                    // cells stay as background.
                    line = line.PadRight(width);
                }
                for (int column = 0; column < width; ++column)
                {
                    if (line[column] != ' ')
                    {
                        graphics.FillRectangle(ProcessConverterServerLayout.wrapperDisposed, column, row, 1, 1);
                    }
                }
            }
            graphics.Dispose();
        }

        /// <summary>
        /// Gets width.
        /// </summary>
        public int PrintStub { get { return this.width; } }

        /// <summary>
        /// Gets height.
        /// </summary>
        public int DisconnectAspect { get { return this.height; } }

        /// <summary>
        /// Gets the bitmap.
        /// </summary>
        public Bitmap QuoteReference { get { return this.bitmap; } }

        /// <summary>
        /// Gets whether the image is negative.
        /// </summary>
        public bool UncheckMethod { get { return this.isNegative; } }

        /// <summary>
        /// Converts the character image to a negative image.
        /// </summary>
        public void GenerateDockingPane()
        {
            // The negative bitmap has the same size as the original.
            Bitmap negative = new Bitmap(this.width, this.height);
            Graphics graphics = Graphics.FromImage(negative);

            // Each colour channel becomes 1 - c, and alpha is unchanged. For example, white
            // (1,1,1) becomes black (0,0,0).
            ColorMatrix matrix = new ColorMatrix(new float[][]
                {
                    new float[] {-1, 0, 0, 0, 0},
                    new float[] {0, -1, 0, 0, 0},
                    new float[] {0, 0, -1, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {1, 1, 1, 0, 1}
                });

            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(matrix);

            graphics.DrawImage(this.bitmap,
                new Rectangle(0, 0, this.width, this.height),
                0, 0, this.bitmap.Width, this.bitmap.Height,
                GraphicsUnit.Pixel, attributes);

            graphics.Dispose();
            attributes.Dispose();

            // The flag is toggled, so calling this twice restores the original colours and sets
            // UncheckMethod back to false.
            this.bitmap.Dispose();
            this.bitmap = negative;
            this.isNegative = !this.isNegative;
        }

        // The width of the bitmap in pixels.
        private readonly int width;

        // The height of the bitmap in pixels.
        private readonly int height;

        // Represents the character. It is drawn on a tile.
        private Bitmap bitmap;

        // Whether we have converted to negative image or not.
        private bool isNegative;
    }
}
