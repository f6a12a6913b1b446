/*
 * Scans a root directory when Init is called and records each immediate subdirectory's full path
 * under a category name, taken from the map that NameMapper.LoadMap reads from Sort.txt when the
 * folder's name is a key there, else the folder's own name. The single shared instance holds this
 * dictionary, and every other member reads it, so Init must run first; before that the dictionary
 * is null and each member throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRIRORA.GUIUtils
{
	public class CategoryNames
	{
		
		private static readonly CategoryNames instance = new CategoryNames();
		public static CategoryNames Instance => instance;

		public const String WildcardName = "All";

		public void Init(string rootDirPath) {
			if (System.IO.Directory.Exists(rootDirPath)) {
				mRootDirPath = rootDirPath;
				UpdateCategories();
			} else {
				throw new FileNotFoundException("CategoryNames could not scan missing dir: " + rootDirPath);
			}
		}

		Dictionary<string, string> mCategoryNamesToInfo;
		string mRootDirPath;

		/// <summary>
		/// The stored values are already full paths, and Path.Combine returns its second argument
		/// when that is rooted, so each entry comes out as the subdirectory's full path.
		/// </summary>
		public List<string> CategoryDirPaths { get { return mCategoryNamesToInfo.Values.Select(SortVector).ToList(); } }

        public List<string> UIFilterNames
        {
            get
            {

                // The wildcard always comes first and the real names follow in default sorted
                // order, e.g. {"B","A"} gives "All","A","B".
                var namesList = new List<String> { WildcardName };
                var catNames = mCategoryNamesToInfo.Keys.ToList();
                catNames.Sort();
                namesList.AddRange(catNames);
                return namesList;

            }
        }

        public List<string> MappedCategoryNames { get { return mCategoryNamesToInfo.Keys.ToList(); } }

		public bool CategoryNameExists(string name)
		{
			return mCategoryNamesToInfo.ContainsKey(name);
		}

		public string GetDirPathFromMappedCategoryName(String catName) {
			string dirName;
			if (mCategoryNamesToInfo.TryGetValue(catName, out dirName)) {
				return System.IO.Path.Combine(mRootDirPath, dirName);
			} else {
				throw new InvalidOperationException("Non-existent category " + catName);
			}
		}
		
		private void UpdateCategories()
		{
			mCategoryNamesToInfo = new Dictionary<string, string>();

			var catConverter = NameMapper.LoadMap(System.IO.Path.Combine(mRootDirPath, "Sort.txt"));

			var di = new DirectoryInfo(mRootDirPath);
			foreach (DirectoryInfo subDir in di.EnumerateDirectories()) {
				if (catConverter.ContainsKey(subDir.Name)) {
					// Add throws if two folders end up under the same category name, e.g. one is
					// renamed by Sort.txt to another folder's name.
					mCategoryNamesToInfo.Add(catConverter[subDir.Name], subDir.FullName);
				} else {
					mCategoryNamesToInfo.Add(subDir.Name, subDir.FullName);
				}
			}

		}

		private string SortVector(string pVector)
		{
			return System.IO.Path.Combine(mRootDirPath, pVector);
		}
	}
}
