/*
 * Holds image entries tagged with a category, source and key, plus a list type that extracts their
 * sources or images in list order. Entries cannot change after construction and sort by category,
 * then by key, through CompareTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace PRIRORA.BrariTor.Helper
{
    public class RalvodorList : List<Ralvodor>
    {
        public RalvodorList()
        {
        }

        public List<string> GetSourcesList()
        {
            var sourcesList = new List<string>();

            for (int i = 0; i < Count; i++)
            {
                sourcesList.Add(this[i].Source);
            }

            return sourcesList;
        }

        /// <summary>
        /// Returns an untyped ArrayList with one image per entry, in list order, so entries with no
        /// image yield null elements.
        /// </summary>
        public ArrayList GetImagesList()
        {
            var imagesList = new ArrayList();

            for (int i = 0; i < Count; i++)
            {
                imagesList.Add(this[i].Image);
            }


            return imagesList;
        }
    }

    public class Ralvodor : IComparable<Ralvodor>
    {
        private string m_category;
        private string m_source;
        private string m_key;
        private BitmapImage m_image;

        public Ralvodor(string category, string source, string key, BitmapImage image)
        {
            Category = category;
            Source = source;
            Key = key;
            Image = image;
        }

        public string Category
        {
            get { return m_category; }
            private set { m_category = value; }
        }

        public string Source
        {
            get { return m_source; }
            private set { m_source = value; }
        }

        public string Key
        {
            get { return m_key; }
            private set { m_key = value; }
        }

        public BitmapImage Image
        {
            get { return m_image; }
            private set { m_image = value; }
        }

        /// <summary>
        /// Orders by category first and compares keys only when categories match, using
        /// culture-sensitive string comparison; for example (A, z) sorts before (B, a).
        /// </summary>
        public int CompareTo(Ralvodor other)
        {
            if (Category != other.Category)
            {
                return Category.CompareTo(other.Category);
            }

            return Key.CompareTo(other.Key);
        }
    }
}
