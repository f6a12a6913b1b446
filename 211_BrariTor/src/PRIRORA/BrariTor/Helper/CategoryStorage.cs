/*
 * Builds an in-memory catalog of images grouped by category. Init treats each subfolder of
 * RalvodorDir as a category: it loads that folder's image files, a display name for each file and
 * a list of names, then adds fixed sets of pack-URI images under the Fx and automation keys.
 * Lookups read the shared dictionaries afterwards. GetImage and FindOrAddImage return bitmaps by
 * path, and FindOrAddImage loads unknown files into the uncategorised group.
 * EnumerateRalvodorImages turns folder categories into Ralvodor entries using the stored display
 * names. Init must run before FindOrAddImage, because only Init creates the uncategorised
 * dictionary that it adds to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using PRIRORA.UtilsLib;
using System.Diagnostics;

using PRIRORA.Severity;

namespace PRIRORA.BrariTor.Helper
   {
   public class CategoryStorage : Singleton<CategoryStorage>
      {
      /// <summary>
      /// Receives the error events from enumeration and loading, so failed files and missing
      /// display names are logged instead of thrown.
      /// </summary>
      private static readonly SeverityTraceSource trace = new SeverityTraceSource ("CategoryStorage", true);

      /// <summary>
      /// These strings are the keys of imagesByCategory for the groups that do not come from a
      /// folder; EnumerateRalvodorImages skips three of them.
      /// </summary>
      public static string UncategorisedImagesKey = "UncategorisedImages";
      public static string FxImagesKey = "FxImages";
      public static string RootRalvodorImagesKey = "Ralvodor";
      public static string AutomationImagesKey = "Automation";
      /// <summary>
      /// Root folder scanned by Init; each direct subfolder becomes one category, and an optional
      /// Sort.txt here renames those categories.
      /// </summary>
      public static string RalvodorDir = BookmarkTreePaneSite.ConnectView;

      /// <summary>
      /// Outer key is the category name, inner key is the image path: a full file path for folder
      /// images, a pack URI for the Fx and automation groups, or the caller's string for
      /// FindOrAddImage.
      /// </summary>
      private readonly Dictionary<string, Dictionary<string, BitmapImage>> imagesByCategory = new Dictionary<string, Dictionary<string, BitmapImage>> ();
      /// <summary>
      /// One shared bitmap with no source, handed out as the same instance for every miss, so
      /// callers get an object rather than null.
      /// </summary>
      private readonly BitmapImage emptyImage = new BitmapImage ();
      /// <summary>
      /// Filled only by LoadCategoryNames, so it holds just the folder categories and not the Fx,
      /// automation or uncategorised groups.
      /// </summary>
      private Dictionary<string ,List<string>> namesByCategory = new Dictionary<string, List<string>> ();
      /// <summary>
      /// Keyed by full file path, with values of the form category + "\" + name;
      /// EnumerateRalvodorImages reads it as the label for each image.
      /// </summary>
      private Dictionary<string, string> displayNames = new Dictionary<string, string> ();

      /// <summary>
      /// Returns the live key collection of namesByCategory, which lists folder categories only.
      /// </summary>
      public IEnumerable<string> GetCategories ()
	    {
         return namesByCategory.Keys;
	     }

      /// <summary>
      /// The stored list itself is returned, not a copy; an unknown category yields an empty
      /// sequence rather than null.
      /// </summary>
      public IEnumerable<string> GetNames (string category)
	  {
	      List<string> result;

          if (namesByCategory.TryGetValue (category, out result))
	      {
	          return result;
	      }
          return Enumerable.Empty<string>();
	  }

      public BitmapImage GetImage(string category, string uri)
	    {
          // A blank image comes back when the category is unknown. When the category exists
          // but the uri is not in it, the blank image is returned as well.
          BitmapImage result = emptyImage;
	      if (imagesByCategory.ContainsKey (category))
	      {
                if (!imagesByCategory[category].TryGetValue(uri, out result))
                    result = emptyImage;
	      }
	      return result;
	    }

      /// <summary>
      /// Looks in every category first and returns a cached bitmap on an exact key match; otherwise
      /// a missing file gives the shared empty image, and an existing file is loaded and cached
      /// under the uncategorised key.
      /// </summary>
      public BitmapImage FindOrAddImage(string uri)
	   {
	      bool fileExists;

	      // Matching is plain string equality on the key, so a folder image is found only when uri
	      // equals its full path exactly as FileInfo.FullName produced it.
	      Dictionary<string, BitmapImage> temp = imagesByCategory.Values.FirstOrDefault(images => images.ContainsKey(uri));

	      if (temp != null && temp.Any ())
	      {
	          return temp[uri];
	      }

	      // A missing file is not cached, so each later call with the same path checks the disk
	      // again.
	      fileExists = File.Exists(uri);

	      if (!fileExists)
	      {
	          return emptyImage;
	      }

          BitmapImage node = new BitmapImage();
          node.BeginInit();
          // OnLoad makes EndInit read the whole stream, which lets the using block close the file
          // without leaving the bitmap empty.
          node.CacheOption = BitmapCacheOption.OnLoad;
          using (FileStream stream = new FileStream(uri, FileMode.Open, FileAccess.Read))
          {
              node.StreamSource = stream;
              node.EndInit();
          }
          // Requires the uncategorised dictionary created by Init; a later call with the same uri
          // returns early through the search above, so this Add does not see a duplicate from that
          // path.
          imagesByCategory[UncategorisedImagesKey].Add(uri, node);
          return node;
	  }

      /// <summary>
      /// Appends one Ralvodor per image of a folder category to the supplied list; "All" selects
      /// every category except the three skipped keys.
      /// </summary>
      public void EnumerateRalvodorImages (string category, RalvodorList images)
	    {
	      foreach (string path in imagesByCategory.Keys)
	        {
               if (path == UncategorisedImagesKey || path == FxImagesKey || path == AutomationImagesKey)
                  continue;

               // Example: with category "Tools" only the "Tools" dictionary is walked, while with
               // "All" every remaining category is.
               if (category != "All" && path != category)
                  continue;

               Dictionary<string, BitmapImage> fromPath = imagesByCategory[path];
	          foreach (KeyValuePair<string, BitmapImage> keyValuePair in fromPath)
	            {
		          string pathName;
		          // A file gets a display name when LoadCategoryImages loaded it, but an image
		          // added under a folder category some other way has none.
		          if (displayNames.TryGetValue (keyValuePair.Key, out pathName))
			        {
				      images.Add (new Ralvodor (path, keyValuePair.Key, pathName, keyValuePair.Value));
			        }
		          else
			        {
				      // In that case the full path is logged and also used as the display name, so
				      // the entry is still added.
				      trace.TraceEvent (TraceEventType.Error, 0, "Could not find the display name for eyeconic '{0}'", keyValuePair.Key);
				      images.Add (new Ralvodor (path, keyValuePair.Key, keyValuePair.Key, keyValuePair.Value));
			        }
	            }
	        }
	    }

      /// <summary>
      /// Runs as one try block: an exception from the root Sort.txt, the folder scan or a category
      /// load stops all later steps, including the Fx and automation images, and is only logged.
      /// </summary>
      public void Init ()
        {
            try
            {
                // The guard keeps a second call from throwing on this Add, and it keeps images
                // already added by FindOrAddImage.
                if (!imagesByCategory.ContainsKey (UncategorisedImagesKey))
                    imagesByCategory.Add (UncategorisedImagesKey, new Dictionary<string, BitmapImage> ());
                // Maps folder names to category names. For example, the line "Misc Tools" loads
                // the folder Misc as category "Tools", and folders not listed keep their own name.
                Dictionary<string, string> sortNames = ReadSortFile (RalvodorDir + "\\Sort.txt");
                DirectoryInfo ralvodorDirectory = new DirectoryInfo (RalvodorDir);
                if (ralvodorDirectory.Exists)
                {
                    foreach (DirectoryInfo folder in ralvodorDirectory.GetDirectories ())
                    {
                        string categoryName;
                        bool found = sortNames.TryGetValue (folder.Name, out categoryName);
                        if (!found)
                            categoryName = folder.Name;
                        // Images must load first, because LoadCategoryImages also writes the
                        // display names built from categoryName.
                        LoadCategoryImages (folder, categoryName);
                        // namesByCategory.Add throws when the category already exists, for example
                        // on a second Init or when two folders map to the same name; Init's catch
                        // then logs the error and the remaining steps are skipped.
                        LoadCategoryNames (folder, categoryName);
                    }
                }
                LoadFxImages ();
                LoadAutomationImages ();
            }
            catch (Exception ex)
            {
                trace.TraceEvent (TraceEventType.Error, 0, "Could not init CategoriesStorage with {0}", ex.Message);
            }
        }

        /// <summary>
        /// Replaces any earlier image dictionary for the category, then loads each image file and
        /// records its display name; each file has its own try, so one unreadable image only skips
        /// that file.
        /// </summary>
        private void LoadCategoryImages (DirectoryInfo directory, string category)
        {
            imagesByCategory[category] = new Dictionary<string, BitmapImage>();
            // This per-folder Sort.txt maps file names to display names. For example, the line
            // "a.png Apple" in folder Misc gives "Misc\Apple", and an unlisted b.png gives
            // "Misc\b.png".
            Dictionary<string, string> sortNames = ReadSortFile (directory.FullName + "\\Sort.txt");
            FileInfo[] files = directory.GetFiles();
            // Only files whose extension passes IsImageFile are read; names.txt and Sort.txt are
            // excluded this way.
            foreach (FileInfo file in files.Where(IsImageFile))
            {
                try
                {
                    BitmapImage bitmap;
                    bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    using (FileStream stream = new FileStream (file.FullName, FileMode.Open, FileAccess.Read))
                    {
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                    }
                    // The key is the full path, which matches what FindOrAddImage and displayNames
                    // use for the same file.
                    imagesByCategory[category].Add (file.FullName, bitmap);
                    string displayName;
                    if (sortNames.TryGetValue (file.Name, out displayName))
                    {
                        displayNames[file.FullName] = category + "\\" + displayName;
                    }
                    else
                    {
                        displayNames[file.FullName] = category + "\\" + file.Name;
                    }
                }
                catch (Exception ex)
                {
                    CategoryStorage.trace.TraceEvent (TraceEventType.Error, 0, "Could not add image with error {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Collects each non-blank line of the folder's names.txt as-is, without trimming, and
        /// registers an empty list when the file is absent, so every loaded folder category appears
        /// in GetCategories.
        /// </summary>
        private void LoadCategoryNames(DirectoryInfo directory, string category)
        {
            string namesFile = directory.FullName + "\\names.txt";
            if (File.Exists(namesFile))
            {
                List<string> names = new List<string>();
                using (StreamReader reader = File.OpenText(namesFile))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (!string.IsNullOrEmpty(line) && !string.IsNullOrWhiteSpace(line))
                        {
                            names.Add(line);
                        }
                    }
                }
                namesByCategory.Add(category, names);
            }
            else
            {
                namesByCategory.Add(category, new List<string>());
            }
        }

        /// <summary>
        /// Parses "key value" lines into a dictionary, and a missing file gives an empty one. Lines
        /// that are blank, whitespace-only or start with '#' are skipped, and so are lines with no
        /// space.
        /// </summary>
        private Dictionary<string, string> ReadSortFile(string fileName)
	    {
	      Dictionary<string, string> entries = new Dictionary<string, string> ();
	      if (File.Exists (fileName))
	        {
	          using (StreamReader text = File.OpenText (fileName))
	            {
                    string line;
                    while ((line = text.ReadLine ()) != null)
		                {
                            if (!string.IsNullOrEmpty(line) && !string.IsNullOrWhiteSpace(line) && line[0] != '#')
			                {
                    // Splitting on single spaces means a value cannot contain a space and tokens
                    // after the second are ignored. For example, "a.png Big Apple" yields "Big",
                    // and a double space yields an empty value.
                    string[] parts = line.Split(new[] { ' ' });
                    if (parts.Count() >= 2)
			                    {
				                  string key = parts [0];
				                  string value = parts [1];
				                  // A key that appears again overwrites the earlier value, so the
				                  // last line wins; keys compare case-sensitively.
				                  entries [key] = value;
			                    }
			                }
		            }
	            }
	        }
	      return entries;
	    }

        /// <summary>
        /// Registers each listed pack URI under FxImagesKey as a BitmapImage built directly from
        /// the URI, without any file check.
        /// </summary>
        private void LoadFxImages()
        {
            string[] paths = new string[]
                {
                    "pack://application:,,,/FrontPanel;component/Images/FX/Automix/Automix-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Delay/EchoDelay/EchDel-L-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Delay/EchoDelay/EchDel-S-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Delay/MultiTap/MTDel-2-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Delay/MultiTap/MTDel-4-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Delay/MultiTap/MTDel-6-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Delay/PingPong/PPDel_ico.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Delay/Simple/SDel-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Delay/TapeEcho/TapEch_Icon_Dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/BusCompressor/BusComp-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/DeEsser/De-Ess-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/DynamicEQ/DynEq-1-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/DynamicEQ/DynEq-2-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/DynamicEQ/DynEq-4-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/Gate/Gate-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/LMC/LMC-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/MultiBandCompressor/MBComp-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Dynamics/TransientShaper/TrnsShap-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/EQ/GFlex/Gflex-8-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/EQ/GFlex/Gflex-16-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/EQ/GFlex/Gflex-24-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/EQ/GFlex/Gflex-32-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/EQ/Contour/Cont-EQ-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/EQ/Parametric/P-EQ-10-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/EQ/Parametric/P-EQ-6-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Chorus/BandSplit/BSCho-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Chorus/Guitar/GtCho-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Chorus/Stereo/STCHo-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Chorus/Vocal/VocCho-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Flanger/BandSplit/BSFla-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Flanger/Classic/ClaFla-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Flanger/Envelope/EnvFla-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Flanger/Panning/PanFla-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Modulation/Phaser/Classic/ClaPha-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Other/AmpCab/AmpCab-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Other/BassAmp/BassAmp-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Other/DeNoiser/De-Nois-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Other/Enhancer/Enhnc-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Other/PitchShifter/PiShft-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Other/VHD/VHDsat-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/Degenerative/DgenVrb-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/Gated/GatVrb-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/ER/ERVrb-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/ER/ErVrb-Ambient-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/ER/ErVrb-Cathedral-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/ER/ErVrb-RecRoom-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/ER/ErVrb-Stadium-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/ER/ErVrb-Tight-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/LeVerb/LeVerb-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Reverb/Plate/PltVrb-icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Tools/FPPO/FPPO-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Tools/FuncGen/FncGen-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Tools/Monitoring/MultiCH_Mon_icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Tools/Monitoring/StereoMon_icon.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Tools/PhaseScope/Phs-Scp-ico-dropdown.png",
                    "pack://application:,,,/FrontPanel;component/Images/FX/Tools/FENLEDEXMeter/FENLEDEX-ico-dropdown.png"
                };

            // Assigning a fresh dictionary rather than adding to an existing one lets Init run
            // again without duplicate-key errors here.
            imagesByCategory[FxImagesKey] = new Dictionary<string, BitmapImage>();
            foreach (string path in paths)
            {
                imagesByCategory[FxImagesKey].Add(path, new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute)));
            }
        }

        /// <summary>
        /// Same pattern as LoadFxImages for the automation icons, stored under AutomationImagesKey
        /// and replaced on each call.
        /// </summary>
        private void LoadAutomationImages()
        {
            string[] paths = new string[]
                {
                    "pack://application:,,,/FrontPanel;component/Images/Automation/CTRL.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/GPIO.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/GPIO-Armed.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/MIDI.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/MTC.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/NOTE-Off.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/NOTE-Off-Armed.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/NOTE.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/NOTE-Armed.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/PRG.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/PRG-Armed.png",
                    "pack://application:,,,/FrontPanel;component/Images/Automation/SysEx.png"
                };

            imagesByCategory[AutomationImagesKey] = new Dictionary<string, BitmapImage>();
            foreach (string path in paths)
            {
                imagesByCategory[AutomationImagesKey].Add(path, new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute)));
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so a file ending in ".PNG" or ".Jpg" is not
        /// loaded.
        /// </summary>
        private static bool IsImageFile(FileInfo file)
	    {
          return file.Extension == ".jpg" || file.Extension == ".jpeg" || file.Extension == ".gif" || file.Extension == ".bmp" || file.Extension == ".png";
	    }

      }
   }
