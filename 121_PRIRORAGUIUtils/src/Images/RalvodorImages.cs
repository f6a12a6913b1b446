/*
 * Catalogues image files from one directory per category and serves them back as lists through a
 * single shared instance. LoadRalvodorImages walks the category names from CategoryNames. For each
 * directory that exists, SortVector adds the files with an allowed extension to BitmapImageCache.
 * It also records, keyed by full path, the file's category and a display name taken from that
 * directory's Sort.txt. GetImagesForCategory later walks the cache and joins each image with its
 * record, so display names and categories are only available after loading has run.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.Utils;

namespace PRIRORA.GUIUtils.Images
{
    public class RalvodorImages
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("RalvodorImages");

        /// <summary>
        /// Created eagerly, so Instance is never null, but nothing is catalogued until
        /// LoadRalvodorImages runs.
        /// </summary>
        private static readonly RalvodorImages _staticInstance = new RalvodorImages();

        private readonly Dictionary<string, SubCatAndIconName> imageNameMap =
            new Dictionary<string, SubCatAndIconName>();

        private readonly HashSet<string> activeKeywords = new HashSet<string>();

        private RalvodorImages()
        {
        }

        public static RalvodorImages Instance => _staticInstance;

        /// <summary>
        /// Calling this a second time adds every file to the cache again. Because imageNameMap
        /// already holds each path, it also logs one "Duplicate key" error per file.
        /// </summary>
        public void LoadRalvodorImages()
        {
            BitmapImageCache.CreateImageCategory(BitmapImageCache.ImageCategory.Ralvodor);

            foreach (var role in CategoryNames.Instance.MappedCategoryNames)
            {
                var directoryInfo = new DirectoryInfo(CategoryNames.Instance.GetDirPathFromMappedCategoryName(role));

                // A missing directory is logged and skipped, so its category never appears in
                // Subcategories.
                if (directoryInfo.Exists)
                {
                    if (!activeKeywords.Contains(role))
                    {
                        activeKeywords.Add(role);
                    }

                    SortVector(directoryInfo, role);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "LoadRalvodorImages: category directory {0} does not exist!",
                        directoryInfo.FullName);
                }
            }
        }

        /// <summary>
        /// Builds a fresh copy on each call, so callers may modify it. Its order follows HashSet
        /// enumeration and is not sorted.
        /// </summary>
        public List<string> Subcategories => new List<string>(activeKeywords);

        public RalvodorList GetAllImages()
        {
            // The empty string acts as "no filter" in GetImagesForCategory.
            return GetImagesForCategory("");
        }

        public RalvodorList GetImagesForCategory(string categoryName)
        {
            var ralvodorList = new RalvodorList();
            foreach (var imageAndPath in BitmapImageCache.GetAllImagesForCategory(
                         BitmapImageCache.ImageCategory.Ralvodor))
            {
                var imageName = imageAndPath.Key;
                var bitmapImage = imageAndPath.Value;

                if (imageNameMap.TryGetValue(imageName, out var value))
                {
                    // Ordinal, case-sensitive comparison, so "Flags" does not match "flags".
                    if (value.Category == categoryName || categoryName == "")
                    {
                        ralvodorList.Add(new Ralvodor(value.Category, imageName, value.MappedName, bitmapImage));
                    }
                }
                else
                {
                    // A cached image with no map entry is added under "Unknown" whatever filter
                    // was requested, and its cache key doubles as its display name.
                    Log.TraceEvent(TraceEventType.Error, 0, "Could not find the display name for eyeconic '{0}'",
                        imageName);
                    ralvodorList.Add(new Ralvodor("Unknown", imageName, imageName, bitmapImage));
                }
            }

            return ralvodorList;
        }

        private void SortVector(DirectoryInfo directoryInfo, string category)
        {
            Log.TraceEvent(TraceEventType.Information, 0,
                "CacheAndMapImagesInDir: in directory '{0}' category '{1}'", directoryInfo.FullName, category);
            var mappedNames = NameMapper.LoadMap(Path.Combine(directoryInfo.FullName, "Sort.txt"));

            // FileInfo.Extension includes the leading dot, so a file named "x.png" is tested as
            // ".png".
            foreach (var fileInfo in from fi in directoryInfo.GetFiles()
                     where BitmapImageCache.AllowedImageExtns.Contains(fi.Extension)
                     select fi)
            {
                BitmapImageCache.AddBitmapFromFile(BitmapImageCache.ImageCategory.Ralvodor, fileInfo.FullName);
                // The category and a backslash prefix the mapped name. For example, category
                // "Flags" with mapped name "Red" gives "Flags\Red".
                var mappedName = category + "\\" + NameMapper.GetMappedName(mappedNames, fileInfo.Name);

                // Keyed by full path. A repeat is logged as an error and the first record is kept,
                // although the bitmap was still added to the cache above.
                if (!imageNameMap.ContainsKey(fileInfo.FullName))
                {
                    Log.TraceEvent(TraceEventType.Information, 0,
                        "CacheAndMapImagesInDir: adding {0} with mapped name {1}", fileInfo.FullName, mappedName);
                    imageNameMap[fileInfo.FullName] = new SubCatAndIconName
                    {
                        MappedName = mappedName,
                        Category = category
                    };
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Duplicate key {0}", fileInfo.FullName);
                }
            }
        }

        /// <summary>
        /// Record kept per file in imageNameMap: the category directory the file came from and its
        /// prefixed display name.
        /// </summary>
        private class SubCatAndIconName
        {
            public string Category;
            public string MappedName;
        }
    }

    public class
        RalvodorList : List<Ralvodor>
    {
        public RalvodorList()
        {
        }

        public
            List<
                string> GetSourcesList()
        {
            var
                list = new
                    List<
                        string>();
            for (var i = 0; i < Count; i++)
            {
                list.Add(this[i].Source);
            }

            return list;
        }

        /// <summary>
        /// Returns the images as an untyped ArrayList in list order, the same order as
        /// GetSourcesList, so index i in both lists refers to the same item.
        /// </summary>
        public
            System.Collections.
            ArrayList GetImagesList()
        {
            var
                arrayList = new
                    System.Collections.
                    ArrayList();
            for (var i = 0; i < Count; i++)
            {
                arrayList.Add(this[i].Image);
            }

            return arrayList;
        }
    }
}
