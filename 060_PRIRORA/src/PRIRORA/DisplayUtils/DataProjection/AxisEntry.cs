/*
 * Wraps an axis title of any type and shows it through the title's own ToString; a null title
 * throws there.
 */
namespace PRIRORA.DisplayUtils.DataProjection
{
    public class AxisEntry
    {
        private readonly object title;

        public AxisEntry(object title)
        {
            this.title = title;
        }

        public object Title { get { return title; } }

        public override string ToString()
        {
            return Title.ToString();
        }

    }
}
