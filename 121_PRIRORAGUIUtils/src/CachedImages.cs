/*
 * Loads image files from disk into an in-memory cache of WPF BitmapImages grouped by category, and
 * serves them to XAML bindings. A singleton cache holds one registry per category, keyed by the
 * enum name. A category must be created, either directly or by scanning its parent directory,
 * before images can be added to it or read from it. The converter turns a binding value into a
 * path, either a string with a category or an effect type looked up in static path tables, and
 * asks the cache for it, joining relative paths to the category's parent directory. The banner
 * table is chosen once, on first use, from the file-structure options.
 */
using Options;
using PRIRORA.DisplayUtils.VVHelpers;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils
{

    /// <summary>
    /// Singleton reached through Instance; the private constructor stops other instances. All state
    /// is held in plain dictionaries with no locking.
    /// </summary>
    public class BitmapImageCache
    {
        /// <summary>
        /// The converter uses this as its parameter to pick the icon table or the banner table.
        /// Unset matches neither case, so it yields no URI and the binding gets UnsetValue.
        /// </summary>
        public enum FxImageType
        {
            Unset = 0,
            Icon = 1,
            Banner = 2
        }

        /// <summary>
        /// Each value names one image category. Its ToString() name is the key of that category's
        /// registry, and every value has an entry in _parentDirectories, so indexing that map by
        /// any defined value succeeds.
        /// </summary>
        public enum ImageDataCacheKey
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
        }

        private BitmapImageCache() { }

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("BitmapImageCache", /* traceInitialised */ true);

        private static readonly BitmapImageCache _instance = new BitmapImageCache();

        public static BitmapImageCache Instance { get { return _instance; } }

        /// <summary>
        /// Returns the live set rather than a copy, so a caller that adds an extension changes what
        /// AddBitmapFromFile and directory scans accept.
        /// </summary>
        public HashSet<string> AllowedImageExtns { get { return _allImageExtns; } }
        /// <summary>
        /// Matching uses the set's default case-sensitive comparer on extensions that keep their
        /// leading dot, so ".png" matches but ".PNG" does not.
        /// </summary>
        private readonly HashSet<string> _allImageExtns = new HashSet<string> { ".jpg", ".jpeg", ".gif", ".bmp", ".png" };

        /// <summary>
        /// Parent directory for each category. It is the base for relative URIs in GetImage and the
        /// scan root in AddImagesFromSubDirs.
        /// </summary>
        private readonly Dictionary<ImageDataCacheKey, string> _parentDirectories = new Dictionary<ImageDataCacheKey, string>
        {
            { ImageDataCacheKey.Uncategorised, Utils.PaneTokenStubLoader.InsertConfig },
            { ImageDataCacheKey.Automation, Utils.PaneTokenStubLoader.DisconnectSymbol },
            { ImageDataCacheKey.Ralvodor, Utils.PaneTokenStubLoader.DetachBitmap },
            { ImageDataCacheKey.Fx, Utils.PaneTokenStubLoader.RebuildConfig },
            { ImageDataCacheKey.IoSetup, Utils.PaneTokenStubLoader.SearchComponent },
            { ImageDataCacheKey.StatusBar, Utils.PaneTokenStubLoader.RemoveSymbol },
            { ImageDataCacheKey.ManualRouting, Utils.PaneTokenStubLoader.UncheckReference },
            { ImageDataCacheKey.Interop, Utils.PaneTokenStubLoader.UnregisterDomain },
            { ImageDataCacheKey.ChannelStrip, Utils.PaneTokenStubLoader.RegisterQueue },
        };

        /// <summary>
        /// Holds the loaded images of one category, keyed by full file path, and refuses files
        /// whose path does not start with the category's root directory.
        /// </summary>
        private class ImageCategoryRegistry
        {
            public ImageCategoryRegistry(string sourcePath, string rootDir)
            {
                _sourcePath = sourcePath;
                // Normalised to a full path so the prefix test in AddImage compares it with an
                // equally normalised path.
                _rootDir = Path.GetFullPath(rootDir);

                _cachedImages = new Dictionary<string, BitmapImage>();
            }

            public void AddImage(string path)
            {
                // Normalising first means two spellings of the same file, such as "a\..\b.png" and
                // "b.png", give one key, so the duplicate check treats them as one file.
                path = Path.GetFullPath(path);

                // A path outside the root is traced and ignored, not loaded.
                if (path.StartsWith(_rootDir))
                {
                    // Adding a path that is already cached keeps the first image and only traces
                    // an error, so the file is not read twice.
                    if (!_cachedImages.ContainsKey(path))
                    {
                        var image = new BitmapImage();

                        // A failure to open or decode throws out of AddImage. AddImagesFromDir
                        // catches that per file, but AddBitmapFromFile lets it reach its caller.
                        using (FileStream imageStreamSource = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            image.BeginInit();
                            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            // OnLoad decodes all pixels into memory during EndInit, so the image
                            // stays usable after the using block closes the file stream.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.StreamSource = imageStreamSource;
                            image.EndInit();
                        }
                    
                        // The entry is added only after EndInit succeeds, so a file that fails to
                        // decode leaves no entry.
                        _cachedImages.Add(path, image);
                    }
                    else
                        _trace.TraceEvent(TraceEventType.Error, 0, "AddImageUri: image {0} already added", path);
                }
                else
                    _trace.TraceEvent(TraceEventType.Error, 0, "AddImageUri: images in category {0} must share same root dir", _sourcePath);
            }

            /// <summary>
            /// Exact string lookup: the path must equal the full path AddImage stored, including
            /// case and separators, or null is returned.
            /// </summary>
            public BitmapImage GetImage(string path)
            {
                BitmapImage image = null;
                _cachedImages.TryGetValue(path, out image);

                return image;
            }

            public Dictionary<string, BitmapImage> GetAllImages()
            {
                // Returns a new dictionary, so callers cannot change the registry's own map, but
                // the BitmapImage objects are the same instances the cache holds.
                return new Dictionary<string, BitmapImage>(_cachedImages);
            }

            private readonly string _sourcePath;
            private readonly string _rootDir;
            private readonly Dictionary<string, BitmapImage> _cachedImages;
        }

        /// <summary>
        /// Registries are keyed by ImageDataCacheKey.ToString(). Entries are added only by
        /// CreateImageCategory and never removed.
        /// </summary>
        private readonly Dictionary<string, ImageCategoryRegistry> _cachedImageCategories = new Dictionary<string, ImageCategoryRegistry>();

        /// <summary>
        /// Returns null in three cases: the category has not been created, the URI is null or
        /// blank, or no image with that exact path was loaded. Only the last case is traced. When
        /// relative is set, the URI is first joined to the category's parent directory.
        /// </summary>
        public BitmapImage GetImage(ImageDataCacheKey key, string uri, bool relative = false)
        {
            if (relative)
            {
                // Only Ralvodor URIs are trimmed, because a leading backslash would make
                // Path.Combine drop the parent folder.
                if (key == ImageDataCacheKey.Ralvodor)
                {
                    // :HACK: Ralvodor feed images with leading backslash
                    uri = uri.TrimStart('\\');
                }

                // Example: for key Fx and uri "Dynamics\Gate\Gate-bar.png", the lookup key becomes
                // the Fx parent directory joined with that path. It only hits if it equals the
                // full path AddImage stored when the directory was scanned.
                uri = Path.Combine(_parentDirectories[key], uri);
            }

            BitmapImage image = null;
            ImageCategoryRegistry registry;

            if (_cachedImageCategories.TryGetValue(key.ToString(), out registry) &&
                !string.IsNullOrWhiteSpace(uri))
            {
                image = registry.GetImage(uri);

                if (image == null)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "GetImage: cannot find image for category {0}, URI {1}", key.ToString(), uri);
                }
            }

            return image;
        }

        /// <summary>
        /// An unknown category gives an empty dictionary rather than null, so callers can enumerate
        /// the result directly.
        /// </summary>
        public Dictionary<string, BitmapImage> GetAllImagesForCategory(ImageDataCacheKey key)
        {
            ImageCategoryRegistry registry;

            if (_cachedImageCategories.TryGetValue(key.ToString(), out registry))
            {
                return registry.GetAllImages();
            }

            return new Dictionary<string, BitmapImage>();
        }

        /// <summary>
        /// Must run before any image can be added to or read from the category. A second call for
        /// the same key keeps the first registry and its root directory, ignores the new rootDir
        /// and traces an error.
        /// </summary>
        public void CreateImageCategory(ImageDataCacheKey key, string rootDir)
        {
            if (!_cachedImageCategories.ContainsKey(key.ToString()))
            {
                // The enum name also serves as the registry's source label in its error traces.
                _cachedImageCategories.Add(key.ToString(), new ImageCategoryRegistry(key.ToString(), rootDir));
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "CreateImageCategory: category {0} already exists", key.ToString());
            }
        }

        /// <summary>
        /// The file is added only if its category exists and its extension is in the allowed set.
        /// Either failure writes the same extension trace, and a load failure inside AddImage
        /// propagates to the caller.
        /// </summary>
        public void AddBitmapFromFile(string filepath, ImageDataCacheKey key)
        {
            var registry = GetRegistry(key);

            if (registry != null && _allImageExtns.Contains(Path.GetExtension(filepath)))
            {
                registry.AddImage(filepath);
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "AddBitmapFromFile: bad file extension {0}", filepath);
            }
        }

        /// <summary>
        /// This method loads all images in subdirectories of the directory registered for the key
        /// </summary>
        public void AddImagesFromSubDirs(ImageDataCacheKey key, int recursiveDepth)
        {
            // Scans the category's parent directory and throws InvalidOperationException when that
            // directory does not exist. Files directly in the root are loaded as well as those in
            // subdirectories, because each recursion step ends by adding the current directory's
            // files.
            var rootDir = _parentDirectories[key];

            DirectoryInfo newDir = new DirectoryInfo(rootDir);

            if (!newDir.Exists)
                throw new InvalidOperationException("Source dir " + rootDir + " does not exist.");

            // If the category already exists, this only traces an error, and the scan goes on
            // adding into the existing registry.
            CreateImageCategory(key, rootDir);

            var registry = GetRegistry(key);

            RecursivelyAddSubdirImages(newDir, registry, recursiveDepth);
        }
        /// <summary>
        /// recursiveDepth counts the levels below classicDir that are visited. Example: depth 2 on
        /// root R loads the files of each grandchild of R, then of each child, then of R itself,
        /// and great-grandchildren are not visited. A depth of 0 or less loads only classicDir.
        /// Subdirectories are always handled before the directory's own files.
        /// </summary>
        private void RecursivelyAddSubdirImages(DirectoryInfo classicDir, ImageCategoryRegistry imageCache, int recursiveDepth)
        {
            _trace.TraceEvent(TraceEventType.Information, 0, "RecursivelyAddSubdirImages called with \"{0}\"", classicDir.FullName);

            if (recursiveDepth > 0)
            {
                recursiveDepth--;

                // GetDirectories is not inside the try below, so an exception here, for example
                // for a directory that cannot be read, leaves AddImagesFromSubDirs and ends the
                // scan.
                foreach (var subDir in classicDir.GetDirectories())
                {
                    RecursivelyAddSubdirImages(subDir, imageCache, recursiveDepth);
                }
            }

            AddImagesFromDir(classicDir, imageCache);
        }

        // This method adds all images in a directory 
        private void AddImagesFromDir(DirectoryInfo classicPanelDir, ImageCategoryRegistry imageBundle)
        {
            // The extension filter runs lazily as the foreach enumerates, and files with an
            // extension outside the allowed set are never opened.
            var rootChildFiles = classicPanelDir.GetFiles().Where(FNMatchExtn);

            foreach (var file in rootChildFiles)
            {
                // Catching per file means one unreadable or undecodable image is traced and
                // skipped while the rest of the directory still loads.
                try
                {
                    imageBundle.AddImage(file.FullName);
                }
                catch (Exception e)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "AddImagesFromDir threw {0}", e);
                }
            }
        }

        /// <summary>
        /// Returns null when the category has not been created.
        /// </summary>
        private ImageCategoryRegistry GetRegistry(ImageDataCacheKey key)
        {
            ImageCategoryRegistry registry;
            _cachedImageCategories.TryGetValue(key.ToString(), out registry);

            return registry;
        }

        /// <summary>
        /// Predicate for the directory scan. FileInfo.Extension includes the leading dot, like the
        /// entries in the set.
        /// </summary>
        private bool FNMatchExtn(FileInfo p)
        {
            return _allImageExtns.Contains(p.Extension);
        }
    }

    /// <summary>
    /// One-way WPF converter from a binding value to a cached BitmapImage. The static Instance
    /// gives bindings a shared converter object.
    /// </summary>
    public class BitmapImageConverter : IValueConverter
    {
        public BitmapImageConverter() { }

        private static readonly BitmapImageConverter _instance = new BitmapImageConverter();
        public static BitmapImageConverter Instance { get { return _instance; } }

        /// <summary>
        /// Accepts two input shapes. A string value is the URI, with parameter as its
        /// ImageDataCacheKey. Any other value is cast to EffectsRackType, with parameter as an
        /// FxImageType, and the URI comes from the icon or banner table. The casts unbox, so a
        /// value of another type throws InvalidCastException, and a null parameter throws
        /// NullReferenceException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts empty so an FxImageType that matches no case leaves a blank URI.
            string uri = string.Empty;


            BitmapImageCache.ImageDataCacheKey bitmapCacheKey;
            if (value is string)
            {
                // special case, uri is already specified
                uri = value as string;
                bitmapCacheKey = (BitmapImageCache.ImageDataCacheKey)parameter;
            }
            else
            {
                // Fx image defined in Dictionary
                bitmapCacheKey = BitmapImageCache.ImageDataCacheKey.Fx;

                // Effect images always come from the Fx category, so every table path is resolved
                // under the Fx parent directory.
                var fxImageType = (BitmapImageCache.FxImageType)parameter;
                var effectType = (EffectsRackType)value;

                switch (fxImageType)
                {
                    case BitmapImageCache.FxImageType.Icon:
                        // TryGetValue sets uri to null when the effect type has no entry, and the
                        // blank check below turns that into UnsetValue.
                        FxImageIcons.UriDictionary.TryGetValue(effectType, out uri);
                        break;
                    case BitmapImageCache.FxImageType.Banner:
                        FxImageBanners.UriDictionary.TryGetValue(effectType, out uri);
                        break;
                }
            }

            // Returning DependencyProperty.UnsetValue instead of null lets the binding fall back
            // to its FallbackValue or the property default. Table entries holding "" also end
            // here.
            if (string.IsNullOrWhiteSpace(uri))
                return DependencyProperty.UnsetValue;

            // Example: "Dynamics\Gate\Gate-bar.png" parses only as a relative URI, so relative is
            // true and the path is joined to the category's parent directory. "C:\Images\a.png"
            // parses as an absolute file URI and is looked up unchanged. A cache miss also becomes
            // UnsetValue.
            return BitmapImageCache.Instance.GetImage(bitmapCacheKey, uri, !IsAbsoluteUri(uri)) ?? DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Only one-way conversion is supported, so a binding that writes back through this
        /// converter throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this helper.
        /// </summary>
        [DebuggerStepThrough]
        private static bool IsAbsoluteUri(string uri)
        {
            Uri u;
            // RelativeOrAbsolute keeps relative paths from failing to parse. The result is
            // absolute only for strings such as drive-rooted paths or URIs with a scheme.
            if (Uri.TryCreate(uri, UriKind.RelativeOrAbsolute, out u) && u.IsAbsoluteUri)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Carries an image category. The subclasses add either a direct URI or an FxImageType, the
    /// same two shapes BitmapImageConverter accepts.
    /// </summary>
    public class CachedImage
    {
        public CachedImage(BitmapImageCache.ImageDataCacheKey key)
        {
            Key = key;
        }

        public BitmapImageCache.ImageDataCacheKey Key { get; set; }
    }

    /// <summary>
    /// A category plus a path string, the pairing the converter's string branch expects.
    /// </summary>
    public class UriCachedImage : CachedImage
    {
        public UriCachedImage(BitmapImageCache.ImageDataCacheKey key, string uri)
            : base(key)
        {
            Uri = uri;
        }

        public string Uri { get; set; }
    }

    /// <summary>
    /// A category plus the icon or banner selector used by the converter's effect branch.
    /// </summary>
    public class FxCachedImage : CachedImage
    {
        public FxCachedImage(BitmapImageCache.ImageDataCacheKey key, BitmapImageCache.FxImageType fxImageType)
            : base(key)
        {
            FxImageType = fxImageType;
        }

        public BitmapImageCache.FxImageType FxImageType { get; set; }
    }

    /// <summary>
    /// Banner paths per effect type, written with backslashes and relative to the Fx parent
    /// directory. An empty string means the effect has no banner, and the converter returns
    /// UnsetValue for it.
    /// </summary>
    public static class FxImageBanners
    {
        /// <summary>
        /// Assigned only by the static constructor, but callers can still change the dictionary's
        /// contents.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriDictionary {get; private set;}

        /// <summary>
        /// Runs once, before the first access to UriDictionary, so the options must already be set
        /// by then, and later changes to them do not switch tables. The broadcast flag is checked
        /// first, so if both flags are true the broadcast table wins.
        /// </summary>
        static FxImageBanners()
        {
            if (Options.Options.HasBroadcastFileStructure)
            {
                // The collection initializer calls Add, so a repeated EffectsRackType key would
                // throw during type initialisation and make FxImageBanners unusable. Repeated
                // paths, such as the two PhaseScope revisions, are fine.
                UriDictionary = new Dictionary<EffectsRackType, string>
                {
                    { EffectsRackType.undef_effect, "" },
                    { EffectsRackType.diagnostic_effect, "" },

                    // everything above this line is special cases
                    { EffectsRackType.BusCompressor, @"Dynamics\BusCompressor\BusComp-bar.png" },
                    { EffectsRackType.GFlex_8_broadcast, @"EQ\GFlex\GFlex-8-Banner.png" },
                    { EffectsRackType.GFlex_16_broadcast, @"EQ\GFlex\GFlex-16-Banner.png" },
                    { EffectsRackType.GFlex_24_broadcast, @"EQ\GFlex\GFlex-24-Banner.png" },
                    { EffectsRackType.GFlex_32_broadcast, @"EQ\GFlex\GFlex-32-Banner.png" },
                    { EffectsRackType.LVerb_broadcast, @"Reverb\LeVerb\LeVerb-Banner.png" },
                    { EffectsRackType.EchoDelay_Small_broadcast, @"Delay\EchoDelay\EchDel-S-Banner.png" },
                    { EffectsRackType.EchoDelay_Large_broadcast, @"Delay\EchoDelay\EchDel-L-Banner.png" },
                    { EffectsRackType.AllPassFilter_broadcast, @"Other\AllPass\AllpassFilter_Banner.png" },
                    { EffectsRackType.OpticalAutomixer_broadcast, "" },
                    { EffectsRackType.AmpCab_broadcast, "" },
                    { EffectsRackType.BassAmp_broadcast, "" },
                    { EffectsRackType.BlitsGenerator_broadcast, @"Tools\BlitsGenerator\BlitsGenerator_Banner.png" },
                    { EffectsRackType.HarmonicChorus_broadcast, "" },
                    { EffectsRackType.GuitarChorus_broadcast, "" },
                    { EffectsRackType.StereoChorus_broadcast, "" },
                    { EffectsRackType.BandSplitChorus_broadcast, "" },
                    { EffectsRackType.DeEsser_broadcast, @"Dynamics\DeEsser\DeEss-bar.png" },
                    { EffectsRackType.DeNoiser_broadcast, @"Other\DeNoiser\DeNois-bar.png" },
                    { EffectsRackType.Contour_broadcast, "" },
                    { EffectsRackType.DownMixer10ch_broadcast, @"Tools\10DownMixer\10DownMixer_Banner.png" },
                    { EffectsRackType.DownMixer20ch_broadcast, @"Tools\20DownMixer\20DownMixer_Banner.png" },
                    { EffectsRackType.DynamicEQ4_broadcast, @"Dynamics\DynamicEQ\DynEq-4-Banner.png" },
                    { EffectsRackType.DynamicEQS_broadcast, @"Dynamics\DynamicEQ\DynEq-1-Banner.png" },
                    { EffectsRackType.DynamicEQ2_broadcast, @"Dynamics\DynamicEQ\DynEq-2-Banner.png" },
                    { EffectsRackType.Enhancer_broadcast, @"Other\Enhancer\Enhnc-bar.png" },
                    { EffectsRackType.FFTPhaseFrequency_broadcast, @"Tools\FftAnalyser\FPPO-bar.png"},
                    { EffectsRackType.FlangerBandSplit_broadcast, "" },
                    { EffectsRackType.FlangerClassic_broadcast, "" },
                    { EffectsRackType.FlangerEnvelope_broadcast, "" },
                    { EffectsRackType.FlangerPanning_broadcast, "" },
                    { EffectsRackType.FunctionGenerator2016_broadcast, @"Tools\FuncGen\FunctionGenerator2016_Banner.png" },
                    { EffectsRackType.PhaseScopeOscilloscopeRev1_broadcast, @"Tools\PhaseScope\Phs-Scp-Bar.png" },
                    { EffectsRackType.PhaseScopeOscilloscopeRev2_broadcast, @"Tools\PhaseScope\Phs-Scp-Bar.png" },
                    { EffectsRackType.LimiterMaximizerCompressor_broadcast, "" },
                    { EffectsRackType.BasicDelay_largeTimeStep_broadcast, @"Delay\BasicDelay\BDel-L-Banner.png" },
                    { EffectsRackType.LoudnessMeter_broadcast, @"Tools\LoudnessMeter\LoudnessMeter_Banner.png" },
                    { EffectsRackType.MultiTapDelay_6tap_broadcast, @"Delay\MultiTapDelay\MTDel-6-Banner.png" },
                    { EffectsRackType.MultiTapDelay_2tap_broadcast, @"Delay\MultiTapDelay\MTDel-2-Banner.png" },
                    { EffectsRackType.MultiTapDelay_4tap_broadcast, @"Delay\MultiTapDelay\MTDel-4-Banner.png" },
                    { EffectsRackType.MultiBandCompressor_broadcast, @"Dynamics\MultiBandCompressor\MBComp-bar.png" },
                    { EffectsRackType.Monitoring81_broadcast, "" },
                    { EffectsRackType.Monitoring21_broadcast, "" },
                    { EffectsRackType.Monitoring51_broadcast, "" },
                    { EffectsRackType.Monitoring51ST_broadcast, "" },
                    { EffectsRackType.PitchShifter_broadcast, @"Other\PitchShifter\PiShft-bar.png" },
                    { EffectsRackType.Gate_broadcast, @"Dynamics\Gate\Gate-bar.png" },
                    { EffectsRackType.DegenerationReverb_broadcast, "" },
                    { EffectsRackType.EarlyReflectionsReverb_broadcast, "" },
                    { EffectsRackType.ER_Reflection_Room_broadcast, @"Reverb\ReverbHall\ErVrb-Ambient-Banner.png" },
                    { EffectsRackType.ER_Reflection_Cathedral_broadcast, @"Reverb\ReverbHall\ErVrb-Cathedral-Banner.png" },
                    { EffectsRackType.ER_Reflection_RecRoom_broadcast, @"Reverb\ReverbHall\ErVrb-RecRoom-Banner.png" },
                    { EffectsRackType.ER_Reflection_Stadium_broadcast, @"Reverb\ReverbHall\ErVrb-Stadium-Banner.png" },
                    { EffectsRackType.ER_Reflection_Tight_broadcast, @"Reverb\ReverbHall\ErVrb-Tight-Banner.png" },
                    { EffectsRackType.GatedReverb_broadcast, "" },
                    { EffectsRackType.BasicDelay_smallTimeStep_broadcast, @"Delay\BasicDelay\BDel-S-Banner.png" },
                    { EffectsRackType.FENLEDEXMeter_broadcast, @"Tools\FENLEDEXMeter\FENLEDEX-bar.png" },
                    { EffectsRackType.StereoIdentGenerator_broadcast, @"Tools\StereoIdentGenerator\StereoIdentGenerator_Banner.png" },
                    { EffectsRackType.TapeEcho_broadcast, @"Delay\TapeEcho\TapEch-bar.png" },
                    { EffectsRackType.TransientShaper_broadcast, "" },
                    { EffectsRackType.TruePeakMeter_broadcast, @"Tools\TruePeakMeter\TruePeak-Banner.png" },
                    { EffectsRackType.UpMixer51_broadcast, @"Tools\51UpMixer\51UpMixer_Banner.png" },
                    { EffectsRackType.VHD_Rack_broadcast, "" }
                };
            }
            else if (Options.Options.HasLiveFileStructure)
            {
                // Live table: effect types with the _broadcast suffix have no entry here, so under
                // this structure they get no banner.
                UriDictionary = new Dictionary<EffectsRackType, string>
                {
                    { EffectsRackType.undef_effect, "" },
                    { EffectsRackType.diagnostic_effect, "" },

                    // everything above this line is special cases
                    { EffectsRackType.AmpCab, @"Other\AmpCab\AmpCab-Banner.png" },
                    { EffectsRackType.AutoBPM, @"Tools\AutoBPM\AutoBPM_Banner.png" },
                    { EffectsRackType.AutomixerAB, @"Automix\Automix-Banner.png" },
                    { EffectsRackType.AutomixerABC, @"Automix\Automix-Banner.png" },
                    { EffectsRackType.AutomixerABCD, @"Automix\Automix-Banner.png" },
                    { EffectsRackType.BassAmp, @"Other\BassAmp\BassAmp-Banner.png" },
                    { EffectsRackType.BusCompressor, @"Dynamics\BusCompressor\BusComp-bar.png" },
                    { EffectsRackType.Chorus_Vocal, @"Modulation\Chorus\Vocal\VocCho-bar.png" },
                    { EffectsRackType.Chorus_Stereo, @"Modulation\Chorus\Stereo\STCho-bar.png" },
                    { EffectsRackType.Chorus_Guitar, @"Modulation\Chorus\Guitar\GtCho-bar.png" },
                    { EffectsRackType.Chorus_BandsSplit, @"Modulation\Chorus\BandSplit\BSCho-bar.png" },
                    { EffectsRackType.DeEsser, @"Dynamics\DeEsser\De-Ess-Banner.png" },
                    { EffectsRackType.DeNoiser, @"Other\DeNoiser\De-Noise-Banner.png" },
                    { EffectsRackType.Contour, @"EQ\Contour\Cont-EQ-Banner.png" },
                    { EffectsRackType.DynamicEQ_4, @"Dynamics\DynamicEQ\DynEq-4-Banner.png" },
                    { EffectsRackType.DynamicEQ_Small, @"Dynamics\DynamicEQ\DynEq-1-Banner.png" },
                    { EffectsRackType.DynamicEQ_2, @"Dynamics\DynamicEQ\DynEq-2-Banner.png" },
                    { EffectsRackType.Enhancer, @"Other\Enhancer\Enhnc-bar.png" },
                    { EffectsRackType.FFTPhaseFrequency, @"Tools\FPPO\FPPO-bar.png" },
                    { EffectsRackType.Flanger_BandsSplit, @"Modulation\Flanger\BandSplit\BSFla-bar.png" },
                    { EffectsRackType.Flanger_Classic, @"Modulation\Flanger\Classic\ClaFla-bar.png" },
                    { EffectsRackType.Flanger_Envelope, @"Modulation\Flanger\Envelope\EnvFla-bar.png" },
                    { EffectsRackType.Flanger_Panning, @"Modulation\Flanger\Panning\PanFla-bar.png" },
                    { EffectsRackType.FunctionGenerator, @"Tools\FuncGen\FncGen-bar.png" },
                    { EffectsRackType.GFlex_32, @"EQ\GFlex\GFlex-32-Banner.png" },
                    { EffectsRackType.PhaseScopeOscilloscopeRev1, @"Tools\PhaseScope\Phs-Scp-Bar.png" },
                    { EffectsRackType.PhaseScopeOscilloscopeRev2, @"Tools\PhaseScope\Phs-Scp-Bar.png" },
                    { EffectsRackType.LimiterMaximizerCompressor, @"Dynamics\LMC\LMC-bar.png" },
                    { EffectsRackType.GFlex_8, @"EQ\GFlex\GFlex-8-Banner.png" },
                    { EffectsRackType.GFlex_16, @"EQ\GFlex\GFlex-16-Banner.png" },
                    { EffectsRackType.GFlex_24, @"EQ\GFlex\GFlex-24-Banner.png" },
                    { EffectsRackType.MultiTapDelay_6tap, @"Delay\MultiTap\MTDel-6-Banner.png" },
                    { EffectsRackType.MultiTapDelay_2tap, @"Delay\MultiTap\MTDel-2-Banner.png" },
                    { EffectsRackType.MultiTapDelay_4tap, @"Delay\MultiTap\MTDel-4-Banner.png" },
                    { EffectsRackType.MultiBandCompressor, @"Dynamics\MultiBandCompressor\MBComp-bar.png" },
                    { EffectsRackType.MultiChannelMonitoring, @"Tools\Monitoring\MultiCH_Mon_Banner.png" },
                    { EffectsRackType.PEQ_10band, @"EQ\Parametric\P-EQ-10-Banner.png" },
                    { EffectsRackType.PEQ_6band, @"EQ\Parametric\P-EQ-6-Banner.png" },
                    { EffectsRackType.Phaser_Classic, @"Modulation\Phaser\Classic\ClaPha-bar.png" },
                    { EffectsRackType.PingPong_Delay, @"Delay\PingPong\PPDel-Banner.png" },
                    { EffectsRackType.PitchShifter, @"Other\PitchShifter\PiShft-bar.png" },
                    { EffectsRackType.Gate, @"Dynamics\Gate\Gate-bar.png" },
                    { EffectsRackType.LVerb, @"Reverb\LeVerb\LeVerb-Banner.png" },
                    { EffectsRackType.DegenerationReverb, @"Reverb\Degenerative\DgenVrb-bar.png" },
                    { EffectsRackType.ER_Reflection, @"Reverb\ER\ERVrb-bar.png" },
                    { EffectsRackType.ER_Reflection_Room, @"Reverb\ER\ErVrb-Ambient-Banner.png" },
                    { EffectsRackType.ER_Reflection_Cathedral, @"Reverb\ER\ErVrb-Cathedral-Banner.png" },
                    { EffectsRackType.ER_Reflection_RecRoom, @"Reverb\ER\ErVrb-RecRoom-Banner.png" },
                    { EffectsRackType.ER_Reflection_Stadium, @"Reverb\ER\ErVrb-Stadium-Banner.png" },
                    { EffectsRackType.ER_Reflection_Tight, @"Reverb\ER\ErVrb-Tight-Banner.png" },
                    { EffectsRackType.GatedReverb_NoEQ, @"Reverb\Gated\GatVrb-bar.png" },
                    { EffectsRackType.PlateReverb_NoEQ, @"Reverb\Plate\PltVrb-Banner.png" },
                    { EffectsRackType.EchoDelay_Small, @"Delay\EchoDelay\EchDel-S-Banner.png" },
                    { EffectsRackType.EchoDelay_Large, @"Delay\EchoDelay\EchDel-L-Banner.png" },
                    { EffectsRackType.FENLEDEXMeter, @"Tools\FENLEDEXMeter\FENLEDEX-bar.png" },
                    { EffectsRackType.StereoMonitoring, @"Tools\Monitoring\StereoMon_Banner.png" },
                    { EffectsRackType.TapeEcho, @"Delay\TapeEcho\TapEch_banner.png" },
                    { EffectsRackType.TransientShaper, @"Dynamics\TransientShaper\TrnsShap-bar.png" },
                    { EffectsRackType.VHD_Rack, @"Other\VHD\VHDsat-bar.png" }
                };
            }
            else
            {
                // With neither file structure set, every lookup misses, so the converter returns
                // UnsetValue for every effect banner.
                UriDictionary = new Dictionary<EffectsRackType, string>();            
            }
        }
    }
}
