/*
 * Keeps frozen WPF bitmaps in memory, grouped by category, where each category is tied to one root
 * directory from a fixed map. A category must first be created, either with CreateImageCategory or
 * through AddImagesFromSubDirs. Until then, adding or looking up its images only traces an error,
 * and lookups return null or an empty dictionary. Images are read from disk when they are added
 * and stored under their full path. GetImage then finds them by exact key, first joining a
 * relative path to the category root when asked. Every access to the category dictionary happens
 * under a lock on that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils.Images
{
	public static class BitmapImageCache
	{
		private static readonly SeverityTraceSource Trace = 
			new GuiSeverityTraceSource("BitmapImageCache", SourceLevels.Information);

		public enum ImageCategory
		{
			Uncategorised,
			Automation,
			Ralvodor,
			Fx,
			IoSetup,
			StatusBar,
			ManualRouting,
			Interop,
			ChannelStrip,
			ModalDialog,
            Events,
            IoSetupRedundancy,
            Buttons,
            ExternalControl
        }

		/// <summary>
		/// Every ImageCategory value has an entry here, so the indexer lookups in
		/// CreateImageCategory, GetImage and AddImagesFromSubDirs find a root for any category.
		/// </summary>
		private static readonly Dictionary<ImageCategory, string> s_ImageRootDirMap = new Dictionary<ImageCategory, string>
			{
				{ImageCategory.Uncategorised, SystemFilePaths.UncategorisedImagesDir},
				{ImageCategory.Automation, SystemFilePaths.AutomationImagesDir},
				{ImageCategory.Ralvodor, SystemFilePaths.RalvodorDir},
				{ImageCategory.Fx, SystemFilePaths.FxImagesDir},
				{ImageCategory.IoSetup, SystemFilePaths.IoSetupImagesDir},
				{ImageCategory.StatusBar, SystemFilePaths.StatusBarImagesDir},
				{ImageCategory.ManualRouting, SystemFilePaths.ManualRoutingImagesDir},
				{ImageCategory.Interop, SystemFilePaths.InteropImagesDir},
				{ImageCategory.ChannelStrip, SystemFilePaths.ChannelStripImagesDir},
				{ImageCategory.ModalDialog, SystemFilePaths.ModalDialogImagesDir},
				{ImageCategory.Events, SystemFilePaths.EventsImagesDir},
                { ImageCategory.IoSetupRedundancy, SystemFilePaths.IoSetupRedundancyImagesDir},
				{ImageCategory.Buttons, SystemFilePaths.ButtonsImagesDir },
                { ImageCategory.ExternalControl, SystemFilePaths.ExternalControlImagesDir}
            };

		/// <summary>
		/// Holds only the categories created so far, and is also the lock object for all public
		/// members.
		/// </summary>
		private static readonly Dictionary<ImageCategory, ImageFileFactory> s_ImageCaches;
		/// <summary>
		/// Entries carry the leading dot, as Path.GetExtension and FileInfo.Extension return them,
		/// and are matched without regard to case.
		/// </summary>
		private static readonly HashSet<string> s_AllowedImageExtns = new HashSet<string>(StringComparer.OrdinalIgnoreCase){".jpg", ".jpeg", ".gif", ".bmp", ".png" }; 
		/// <summary>
		/// Returns the set instance itself, so anything added to it changes which files the
		/// directory scan loads.
		/// </summary>
		public static HashSet<string> AllowedImageExtns => s_AllowedImageExtns;

        static BitmapImageCache()
		{
			s_ImageCaches = new Dictionary<ImageCategory, ImageFileFactory>();
		}

		/// <summary>
		/// Returns null and traces an error if the category was never created or no image is stored
		/// under the resulting key; when relative is false the uri is used unchanged as the key.
		/// </summary>
		public static BitmapImage GetImage(ImageCategory category, string uri, bool relative = false)
		{
			BitmapImage res = null;
			lock (s_ImageCaches)
			{
				if (s_ImageCaches.TryGetValue(category, out var cache))
				{
					if (relative)
					{
						if (category == ImageCategory.Ralvodor)
                        {
							// Path.Combine discards the root when the second part starts with a
							// backslash, so the backslash is trimmed to keep Ralvodor paths under
							// their root.
							uri = uri.TrimStart('\\');
						}

						// Example: a relative "\icons\a.png" in Ralvodor becomes "icons\a.png" and
						// is then joined to the Ralvodor root.
						uri = Path.Combine(s_ImageRootDirMap[category], uri);
					}
					// The key must match the full path that AddImageUri stored, and the dictionary
					// compares it case-sensitively.
					res = cache.GetImage(uri);
					if (res == null)
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "GetImage: cannot find image for category {0}, URI {1}", category, uri);	
					}
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "GetImage: cannot find image cache for category {0}", category);  
				}
			}

			return res;
		}

		/// <summary>
		/// Returns a copy, so callers may change the result without touching the cache; a category
		/// that was never created gives an empty dictionary.
		/// </summary>
		public static Dictionary<string, BitmapImage> GetAllImagesForCategory(ImageCategory category)
		{
			lock (s_ImageCaches)
			{
				if (s_ImageCaches.TryGetValue(category, out var cache))
				{
					return cache.GetAllImages();
				}
			}

			return new Dictionary<string, BitmapImage>();
		}
		
		/// <summary>
		/// Calling this again for an existing category keeps its images and only traces a warning.
		/// </summary>
		public static void CreateImageCategory(ImageCategory category)
		{
			lock (s_ImageCaches)
			{
				if (!s_ImageCaches.ContainsKey(category))
				{
					s_ImageCaches.Add(category, new ImageFileFactory(category, s_ImageRootDirMap[category]));
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Warning, 0, "CreateImageCategory: category {0} already exists", category);
				}
			}
		}


		/// <summary>
		/// Unlike the directory scan, exceptions from reading the file are not caught here and
		/// reach the caller.
		/// </summary>
		public static void AddBitmapFromFile(ImageCategory category, string filepath)
		{
			// The extension check ignores case, so "a.PNG" passes the assertion.
			PriroraAssert.Assert(AllowedImageExtns.Contains(Path.GetExtension(filepath)),
				"AddBitmapFromFile: unhandled file extension " + filepath);

			lock (s_ImageCaches)
			{
				s_ImageCaches.TryGetValue(category, out var cache);
				if (cache != null)
				{
					cache.AddImageUri(filepath);
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "AddBitmapFromFile: category {0} doesn't exist", category);
				}
			}
		}

		public static void AddImagesFromSubDirs(ImageCategory category, int recursiveDepth)
		{
			// The category is created before the root is checked, so a missing root directory
			// still leaves an empty category behind.
			CreateImageCategory(category);
			var rootdirinfo = new DirectoryInfo(s_ImageRootDirMap[category]);
			if (!rootdirinfo.Exists)
			{
				throw new InvalidOperationException($"Image root directory '{rootdirinfo.FullName}' does not exist.");
			}
			// The lock is held for the whole directory walk and all file loads, which blocks every
			// other cache call until it finishes.
			lock (s_ImageCaches)
			{
				s_ImageCaches.TryGetValue(category, out var cache);
				RecursivelyAddSubdirImages(rootdirinfo, cache, recursiveDepth);
			}
		}

		/// <summary>
		/// Each level lowers maxDepth by one, and subdirectories are loaded before the files of
		/// curDir. Example: depth 0 loads only curDir, and depth 1 also loads its direct
		/// subdirectories.
		/// </summary>
		private static void RecursivelyAddSubdirImages(DirectoryInfo curDir, ImageFileFactory cache, int maxDepth)
		{
			Trace.TraceEvent(TraceEventType.Verbose, 0, $"RecursivelyAddSubdirImages called with \"{curDir.FullName}\"");

			if (maxDepth > 0)
			{
				maxDepth--;
				var subdirs = curDir.GetDirectories();
				foreach (var subdir in subdirs)
				{
					RecursivelyAddSubdirImages(subdir, cache, maxDepth);
				}
			}

			AddImagesFromDir(cache, curDir);
		}

		private static void AddImagesFromDir(ImageFileFactory cache, DirectoryInfo dir)
		{
			foreach (var dirFile in dir.GetFiles().Where(f => AllowedImageExtns.Contains(f.Extension)))
			{
				try
				{
					// Errors are traced per file, so one unreadable image does not stop the rest
					// of the directory from loading.
					cache.AddImageUri(dirFile.FullName);
				}
				catch (Exception e)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "AddImagesFromDir threw {0}", e);
				}
			}
		}

		/// <summary>
		/// Holds one category's images keyed by full path. It takes no lock of its own and relies
		/// on callers holding the lock on s_ImageCaches.
		/// </summary>
		private class ImageFileFactory
		{
			private readonly ImageCategory _category;
			private readonly string _rootDir;
			private readonly Dictionary<string, BitmapImage> _imageCache = new Dictionary<string, BitmapImage>();

			public ImageFileFactory(ImageCategory category, string rootDir)
			{
				_category = category;
				// The root is normalised once, so the prefix check in AddImageUri compares two
				// full paths.
				_rootDir = Path.GetFullPath(rootDir);
			}

			public void AddImageUri(string path)
			{
				// Normalising the path here makes "dir\..\a.png" and "a.png" share one key.
				path = Path.GetFullPath(path);
				// Paths outside the category root are rejected with a trace and never loaded.
				if (path.StartsWith(_rootDir))
				{
					// A path that is already stored is not reloaded; only an error is traced.
					if (!_imageCache.ContainsKey(path))
					{
						var image = new BitmapImage();

						// The image is fully read during EndInit, so the file is closed once
						// loading ends.
						using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
						{
						image.BeginInit();
						// Ignoring the embedded colour profile means the pixels are decoded as
						// stored.
						image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
						image.CacheOption = BitmapCacheOption.OnLoad;
						image.StreamSource = fs;
						image.EndInit();
						}
						// Freezing makes the image read-only, so WPF lets it be shared across
						// threads and bindings.
						image.Freeze();

						// The entry is added only after loading succeeded, so a file that fails to
						// decode leaves no key behind.
						_imageCache.Add(path, image);
					}
					else
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "AddImageUri: image {0} already added", path);
					}
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "AddImageUri: images in category {0} must share same root dir", _category);
				}
			}

			public BitmapImage GetImage(string uri)
			{
				_imageCache.TryGetValue(uri, out var image);
				return image;
			}

			public Dictionary<string, BitmapImage> GetAllImages()
			{
				return new Dictionary<string, BitmapImage>(_imageCache);
			}
		}

		/// <summary>
		/// The converters use this value to choose which URI table supplies an effects rack image;
		/// Unset matches no table.
		/// </summary>
		public enum FxImageType
		{
			Unset,
			Icon,
			Banner,
			SmallScreenBanner,
			Meter,
			SmallScreenMeter
		}

		/// <summary>
		/// Selects the layer of a meter image that the VU meter converter looks up.
		/// </summary>
		public enum FxImagePartType
		{
			Background,
			Foreground
		}
	} // class
} // namespace
