/*
 * A mutable wrapper around a double; the parameterless constructor leaves Value at zero.
 */
namespace PRIRORA.DisplayUtils
{
    public class DbValue
    {
        private double value;

        public DbValue()
        {
        }

        public DbValue( double value )
        {
            this.value = value;
        }

        public double Value
        {
            get => value;
            set => this.value = value;
        }
    }
}
