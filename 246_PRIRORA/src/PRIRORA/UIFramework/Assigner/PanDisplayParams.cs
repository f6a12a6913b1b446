namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Where a pan graph draws its marker: offset and size in the display, the spread's inversion
    /// in each direction and the horizontal travel limit.
    /// </summary>
    public class PanDisplayParams
    {
        public double XOffset { get; set; }

        public double YOffset { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool XSpreadInverted { get; set; }

        public bool YSpreadInverted { get; set; }

        public bool Inverted { get; set; }

        public double HorizontalLimit { get; set; }
    }
}
