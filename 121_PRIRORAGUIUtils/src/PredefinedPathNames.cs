/*
 * Loads lists of predefined names for each category from a names.txt file in that category's
 * directory and serves them per category or all together. Init must run before the getters return
 * anything: it takes the mapped category names from CategoryNames, sorts them, and reads the file
 * for each category whose directory exists. A category whose directory is missing gets no entry,
 * while an existing directory without names.txt gets an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRIRORA.GUIUtils
{
    public class PredefinedPathNames
    {
        #region Singleton

        private static readonly PredefinedPathNames instance = new PredefinedPathNames();

        public static PredefinedPathNames Instance => instance;

        #endregion

        /// <summary>
        /// Keyed by mapped category name with the default, case-sensitive string comparer.
        /// </summary>
        private readonly Dictionary<string, List<string>> predefinedNames = new Dictionary<string, List<string>>();

        public PredefinedPathNames()
        {
        }


        /// <summary>
        /// A second call adds the same category keys again, and Dictionary.Add throws
        /// ArgumentException at the first one.
        /// </summary>
        public void Init()
        {
            var categories = CategoryNames.Instance.MappedCategoryNames;
            categories.Sort();
            foreach (var mappedCategoryName in categories)
            {
                var folder = new DirectoryInfo(
                    CategoryNames.Instance.GetDirPathFromMappedCategoryName(mappedCategoryName));
                if (folder.Exists)
                {
                    LoadNamesFile(folder, mappedCategoryName);
                }
            }
        }


        private bool CategoryExists(string name)
        {
            return CategoryNames.Instance.CategoryNameExists(name);
        }

        public IEnumerable<string> GetAllNames()
        {
            //may not be efficient enough
            var list = new List<string>();
            // Names from all categories are concatenated into a new list; a name listed in several
            // categories appears once per category.
            foreach (var value in predefinedNames.Values)
            {
                list.AddRange(value.ToList());
            }

            return list;
        }


        public IEnumerable<string> GetNamesForCategory(string category)
        {
            // A category that is unknown or was not loaded gives an empty sequence, not null; a
            // loaded one returns the stored list itself.
            return predefinedNames.TryGetValue(category, out var names)
                ? names
                : Enumerable.Empty<string>();
        }


        private void LoadNamesFile(DirectoryInfo folder, string categoryName)
        {
            var fileHere = Path.Combine(folder.FullName, "names.txt");
            if (File.Exists(fileHere))
            {
                var txtLines = new List<string>();

                using (var file = File.OpenText(fileHere))
                {
                    string line;
                    while ((line = file.ReadLine()) != null)
                    {
                        // Blank and whitespace-only lines are skipped; other lines are kept
                        // exactly as read, including leading or trailing spaces.
                        if (!string.IsNullOrEmpty(line) && !string.IsNullOrWhiteSpace(line))
                        {
                            txtLines.Add(line);
                        }
                    }
                }

                predefinedNames.Add(categoryName, txtLines);
            }
            else
            {
                predefinedNames.Add(categoryName, new List<string>());
            }
        }
    }
}
