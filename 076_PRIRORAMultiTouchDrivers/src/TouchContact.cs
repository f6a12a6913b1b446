namespace PRIRORA.MultiTouchDrivers
{
    /// <summary>
    /// One contact of a touch report: its id (unique across the screens' drivers), its position in
    /// desktop coordinates, whether it is down, and its size.
    /// </summary>
    public class TouchContact
    {
        public TouchContact(int id, int x, int y, bool down, int width, int height)
        {
            Id = id;
            X = x;
            Y = y;
            Down = down;
            Width = width;
            Height = height;
        }

        public int Id { get; }

        /// <summary>
        /// The id the contact is traced under: the same as Id.
        /// </summary>
        public int TouchContactId => Id;

        public int X { get; }

        public int Y { get; }

        public bool Down { get; }

        public int Width { get; }

        public int Height { get; }
    }
}
