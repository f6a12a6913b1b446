namespace PRIRORA.GUIUtils
{
    using System;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// An ralvodor with extra metadata
    /// </summary>
    public class Ralvodor : IComparable<Ralvodor>
    {
        /// <summary>
        /// The category that the Ralvodor will be sorted into
        /// </summary>
        private string category;
        
        /// <summary>
        /// The raw name of the ralvodor's file (for debugging and logging purposes only)
        /// </summary>
        private string source;

        /// <summary>
        /// The parsed name of the ralvodor
        /// </summary>
        private string key;


        /// <summary>
        /// The ralvodor image
        /// </summary>
        private BitmapImage image;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ralvodor"/> class.
        /// </summary>
        /// <param name="category">The category that the Ralvodor will be sorted into</param>
        /// <param name="source">The raw name of the ralvodor's file (for debugging and logging purposes only)</param>
        /// <param name="key">The parsed name of the ralvodor</param>
        /// <param name="image">The ralvodor image</param>
        public Ralvodor(string category, string source, string key, BitmapImage image)
        {
            // The arguments are stored as given with no null checks; CompareTo later dereferences
            // Category and Key.
            this.Category = category;
            this.Source = source;
            this.Key = key;
            this.Image = image;
        }


        /// <summary>
        /// Gets the ralvodor's category
        /// </summary>
        public string Category
        {
            get { return category; }
            private set { category = value; }
        }

        /// <summary>
        /// Gets the raw name of the ralvodor's file (for debugging and logging purposes only)
        /// </summary>
        public string Source
        {
            get { return source; }
            private set { source = value; }
        }

        /// <summary>
        /// Gets the parsed name of the ralvodor
        /// </summary>
        public string Key
        {
            get { return key; }
            private set { key = value; }
        }

        /// <summary>
        /// Gets the ralvodor image
        /// </summary>
        public BitmapImage Image
        {
            get { return image; }
            private set { image = value; }
        }

        /// <summary>
        /// Compare this Ralvodor with another
        /// </summary>
        /// <param name="other">The ralvodor to compare against</param>
        /// <returns>Whether or not this Ralvodor is less than, equal to or greater than the given ralvodor</returns>
        public int CompareTo(Ralvodor other)
        {
            // Icons sort by category first and then by key, so a sorted list groups icons by
            // category with names in order inside each group.
            if (this.Category != other.Category)
            {
                // This uses the current culture's string comparison. A null Category on this
                // instance throws here, and a null other throws one line earlier.
                return this.Category.CompareTo(other.Category);
            }

            // Only reached when the categories match by ordinal equality; a null Key on this
            // instance throws.
            return this.Key.CompareTo(other.Key);
        }
    }
}
