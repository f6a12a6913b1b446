/*
 * Holds one image together with the strings naming its category, source and key, all fixed at
 * construction.
 */
using System;
using System.Windows.Media.Imaging;

namespace PRIRORA.GUIUtils.Images
{
	public class Ralvodor: IComparable<Ralvodor>
	{
		private string _category;
		private string _source;
		private string _key;
		private BitmapImage _image;

		public Ralvodor(string category, string source, string key, BitmapImage image)
		{
			Category = category;
			Source = source;
			Key = key;
			Image = image;
		}

		public string Category
		{
			get => _category;
			private set => _category = value;
		}

		public string Source
		{
			get => _source;
			private set => _source = value;
		}

		public string Key
		{
			get => _key;
			private set => _key = value;
		}

		public BitmapImage Image
		{
			get => _image;
			private set => _image = value;
		}

		/// <summary>
		/// Sorts by Category, then by Key, using culture-aware string comparison; Source and Image
		/// play no part, and other must not be null.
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
