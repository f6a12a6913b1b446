namespace PRIRORA.GUIUtils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Severity;
    using Utils;

    /// <summary>
    /// Class which maintains the current structure of and loads the relevant PNG ralvodor file information
    /// </summary>
    public class RalvodorImages
    {
        /// <summary>
        /// Keeps track of the source images with their category and display names
        /// </summary>
        private readonly Dictionary<string, CategoryAndName> imageNames = new Dictionary<string, CategoryAndName>();

        /// <summary>
        /// Tracks the relevant categories
        /// </summary>
        private readonly HashSet<string> categories = new HashSet<string>();

        /// <summary>
        /// Prevents a default instance of the <see cref="RalvodorImages"/> class being created
        /// </summary>
        private RalvodorImages()
        {
        }

        /// <summary>
        /// Singleton trace source for ralvodor logging
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RalvodorImages", true);

        /// <summary>
        /// The singleton instance of the <see cref="RalvodorImages"/> class
        /// </summary>
        private static readonly RalvodorImages instance = new RalvodorImages();

        /// <summary>
        /// Gets the single instance of the <see cref="RalvodorImages"/> class
        /// </summary>
        public static RalvodorImages Instance
        {
            // The instance is created when the type initialises, so every caller shares one set of
            // categories and name mappings.
            get { return instance; }
        }

        /// <summary>
        /// Loads the ralvodor images from the mapped category directories
        /// </summary>
        public void LoadRalvodorImages()
        {
            // Each mapped category name is resolved to a directory. Only existing directories add
            // a category and load images.
            var categoryDirs = CategoryNames.Instance.MappedCategoryNames;

            // The image category is created before any folder is scanned, so each
            // AddBitmapFromFile call below has an existing category to add to.
            BitmapImageCache.Instance.CreateImageCategory(BitmapImageCache.ImageDataCacheKey.Ralvodor,
                PaneTokenStubLoader.DetachBitmap);

            // Walk the Ralvodor directory, attempting to load a subfolder map and the images within it.
            foreach (var categoryName in categoryDirs)
            {
                var categoryDir = CategoryNames.Instance.GetDirPathFromMappedCategoryName(categoryName);
                var categDirInfo = new DirectoryInfo(categoryDir);

                if (categDirInfo.Exists)
                {
                    // The HashSet already ignores duplicates, so this check only saves an extra
                    // Add call; calling the load more than once leaves the category set unchanged.
                    if (!this.categories.Contains(categoryName))
                    {
                        this.categories.Add(categoryName);
                    }

                    // Only the top level of the directory is scanned; subfolders are not walked.
                    this.CacheAndMapImagesInDir(categDirInfo, categoryName);
                }
                else
                {
                    // A missing folder is logged and skipped so the remaining categories still
                    // load.
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadRalvodorImages: category directory {0} does not exist!", categDirInfo.FullName);
                }
            }
        }

        /// <summary>
        /// Gets the set of unique top-level subcategories
        /// </summary>
        public List<string> Subcategories
        {
            // Returns a fresh copy, so callers cannot change the set inside the class. The order
            // follows the HashSet, not the load order.
            get { return this.categories.ToList(); }
        }

        /// <summary>
        /// Gets the list of all our images
        /// </summary>
        /// <returns>All the eyeconices we have</returns>
        public RalvodorList GetAllImages()
        {
            // An empty category name acts as the match-all wildcard in GetImagesForCategory.
            return this.GetImagesForCategory("");
        }

        /// <summary>
        /// Find all images that belong to the given category (any) and return their data.
        /// </summary>
        /// <param name="categoryName">The category name to match - empty for any category</param>
        /// <returns>The list of images that match the filter. </returns>
        public RalvodorList GetImagesForCategory(string categoryName)
        {
            var results = new RalvodorList();

            // Apply if ralvodor thumbnail has the given category. Or if we're matching any
            // i.e. the given key to the thumbnail name matches the thumbnail key, 
            // or if we are using the any wildcard.
            var images = BitmapImageCache.Instance.GetAllImagesForCategory(BitmapImageCache.ImageDataCacheKey.Ralvodor);
            foreach (var itemPair in images)
            {
                var ralvodorKey = itemPair.Key;
                var ralvodorBitmap = itemPair.Value;

                CategoryAndName categoryAndName;
                // The cache keys are full file paths, the same keys written to imageNames in
                // CacheAndMapImagesInDir.
                if (this.imageNames.TryGetValue(ralvodorKey, out categoryAndName))
                {
                    // Passing "" returns every mapped image. A category with no matches gives an
                    // empty list rather than null.
                    if (categoryAndName.Category == categoryName || categoryName == "")
                    {
                        results.Add(new Ralvodor(categoryAndName.Category, ralvodorKey, categoryAndName.DisplayName, ralvodorBitmap));
                    }
                }
                else
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find the display name for eyeconic '{0}'", ralvodorKey);
                    // A cached bitmap with no name mapping is still returned under the category
                    // "Unknown", using its path as its name. This happens whatever category filter
                    // was asked for.
                    results.Add(new Ralvodor("Unknown", ralvodorKey, ralvodorKey, ralvodorBitmap));
                }
            }

            return results;
        }

        /// <summary>
        /// Reads the LUT if present, cache and LUT all images found at that category level.
        /// i.e. only one subfolder level at a time.
        /// </summary>
        /// <param name="inDir">Directory to look in</param>
        /// <param name="category">Category associated with this folder</param>
        private void CacheAndMapImagesInDir(DirectoryInfo inDir, string category)
        {
            // File extensions are matched exactly against the cache's allowed set, so a match
            // depends on the case of the set's entries.
            var mapper = new ExtensionFilter { AllowedExtensions = BitmapImageCache.Instance.AllowedImageExtns };
            Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CacheAndMapImagesInDir: in directory '{0}' category '{1}'", inDir.FullName, category);
            // Sort.txt in the same folder supplies the display-name mapping for that folder.
            var map = NameMapper.LoadMap(Path.Combine(inDir.FullName, "Sort.txt"));
            foreach (var file in inDir.GetFiles().Where(mapper.IsAllowed))
            {
                // The bitmap is cached before its name is checked for duplicates, so a file seen
                // again on a second load is re-added to the cache.
                BitmapImageCache.Instance.AddBitmapFromFile(file.FullName, BitmapImageCache.ImageDataCacheKey.Ralvodor);
                // Display names take the form "category\mapped name", for example "Reverb\Plate".
                var mappedName = category + "\\" + NameMapper.GetMappedName(map, file.Name);

                // Keyed by full path, so the same file name in two folders gives two separate
                // entries; only rescanning the same path hits the duplicate branch.
                if (!this.imageNames.ContainsKey(file.FullName))
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CacheAndMapImagesInDir: adding {0} with mapped name {1}", file.FullName, mappedName);
                    this.imageNames[file.FullName] =
                        new CategoryAndName
                        {
                            DisplayName = mappedName,
                            Category = category
                        };
                }
                else
                {
                    // The first mapping is kept, and the repeat is only logged.
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Duplicate key {0}", file.FullName);
                }
            }
        }

        /// <summary>
        /// Ralvodor category and display name pair
        /// </summary>
        private class CategoryAndName
        {
            /// <summary>
            /// Gets or sets the category of the ralvodor
            /// </summary>
            public string Category { get; set; }

            /// <summary>
            /// Gets or sets the matched display name of the ralvodor
            /// </summary>
            public string DisplayName { get; set; }
        }

        /// <summary>
        /// Helper class
        /// </summary>
        private sealed class ExtensionFilter
        {
            /// <summary>
            /// Gets or sets allowed extensions
            /// </summary>
            public HashSet<string> AllowedExtensions { get; set; }

            /// <summary>
            /// Test if a file is acceptable
            /// </summary>
            /// <param name="file">File to test</param>
            /// <returns>True if the file's image can be loaded</returns>
            public bool IsAllowed(FileInfo file)
            {
                // FileInfo.Extension includes the leading dot, for example ".png", so the allowed
                // set must use the same form.
                return this.AllowedExtensions.Contains(file.Extension);
            }
        }
    }
}
