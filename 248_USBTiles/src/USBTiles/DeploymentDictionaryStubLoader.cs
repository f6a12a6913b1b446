namespace USBTiles
{
    /// <summary>
    ///     A glyph for drawing text, built from rows of characters in which any non-space character is a lit pixel.
    /// </summary>
    public class DeploymentDictionaryStubLoader
    {
        /// <summary>
        /// Width comes from the constructor argument, not the row strings, so every glyph in a set
        /// can share one width.
        /// </summary>
        private readonly int parentVersion;
        private readonly int childUrl;
        private bool urlList;
        private System.Drawing.Bitmap cancelInitialized;

        public DeploymentDictionaryStubLoader(string[] urlList, int cancelInitialized)
        {
            parentVersion = cancelInitialized;
            // Height is the number of rows, so one string per pixel row.
            childUrl = urlList.Length;
            this.cancelInitialized = new System.Drawing.Bitmap(parentVersion, childUrl, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(this.cancelInitialized))
            {
                // The whole bitmap is filled with the space colour first, so only lit pixels need
                // drawing.
                g.Clear(FormAttributeStubLoader.parentVersion); // Output colour for space.

                for (int preY = 0; preY < urlList.Length; preY++)
                {
                    string line = urlList[preY];
                    // Each string is padded to a standard width with spaces, on the right. Strings longer than the standard will be clipped.
                    if (line.Length < cancelInitialized)
                    {
                        line = line.PadRight(cancelInitialized);
                    }

                    for (int preX = 0; preX < cancelInitialized; preX++)
                    {
                        if (line[preX] != ' ')
                        {
                            g.FillRectangle(FormAttributeStubLoader.childUrl, preX, preY, 1, 1);
                        }
                    }
                }
            }
        }

        /// <summary>Gets the width of the glyph bitmap.</summary>
        /// <value>The width of the glyph bitmap in pixels.</value>
        public int UnregisterEditor => parentVersion;

        /// <summary>Gets the height of the glyph bitmap.</summary>
        /// <value>The height of the glyph bitmap in pixels.</value>
        public int InsertPane => childUrl;

        /// <summary>Gets the pixel data of the glyph.</summary>
        /// <value>The bitmap containing the pixel data of the glyph.</value>
        public System.Drawing.Bitmap LoadControl => cancelInitialized;

        /// <summary>Gets a value indicating whether the colours of the glyph bitmap are inverted.</summary>
        /// <value><see langword="true"/> if the colours are inverted; otherwise, <see langword="false"/>.</value>
        public bool QuoteOptions => urlList;

        /// <summary>
        /// Replaces the bitmap with a colour-inverted copy and flips the inverted flag, so calling
        /// it twice restores the original colours.
        /// </summary>
        public void NavigateSolution()
        {
            System.Drawing.Bitmap invertedFont = new System.Drawing.Bitmap(parentVersion, childUrl);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(invertedFont))
            {
                // Each colour channel becomes 1 - c while alpha stays unchanged, so white becomes
                // black and black becomes white.
                float[][] colourMatrixElements =
                {
                    new[] {-1.0f, 0.0f, 0.0f, 0.0f, 0.0f},
                    new[] {0.0f, -1.0f, 0.0f, 0.0f, 0.0f},
                    new[] {0.0f, 0.0f, -1.0f, 0.0f, 0.0f},
                    new float[] {0.0f, 0.0f, 0.0f, 1.0f, 0.0f},
                    new[] {1.0f, 1.0f, 1.0f, 0.0f, 1.0f}
                };
                System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(colourMatrixElements);
                System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
                imageAttributes.SetColorMatrix(colorMatrix);

                // The source is drawn at its own size into a same-size target, so no scaling
                // happens.
                graphics.DrawImage(cancelInitialized, new System.Drawing.Rectangle(0, 0, parentVersion, childUrl), 0, 0, cancelInitialized.Width, cancelInitialized.Height,
                    System.Drawing.GraphicsUnit.Pixel, imageAttributes);
                imageAttributes.Dispose();
            }

            cancelInitialized = invertedFont;
            urlList = !QuoteOptions;
        }
    }
}
