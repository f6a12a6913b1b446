using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils {
    /// <summary>
    /// Represents a format which contains one or more FormatComponents
    /// Static methods for interacting with the list of known formats
    /// This class is, within reason, thread safe and can be called from
    /// any thread. Availble formats can change at runtime.
    /// </summary>
    public class Format {
        public const int MaxShortNameLen = 4;

        /// <summary>
        /// A global list of all known formats
        /// </summary>
        private static readonly List<Format> allFormats = new List<Format>();

        private static readonly object syncObject = new object();

        /// <summary>
        /// Event fired when formats are added to or removed from service.
        /// May not be fired on UI thread!
        /// </summary>
        public static event Action FormatsChanged;

        /// <summary>
        /// Runs on whichever thread made the change, and callers invoke it only after releasing
        /// syncObject.
        /// </summary>
        private static void TriggerFormatChanged() {
            FormatsChanged?.Invoke();
        }

        /// <summary>
        /// Human-readable long descriptive name for this format
        /// </summary>
        private readonly string displayName;

        /// <summary>
        /// Unique name for this hardware format
        /// </summary>
        private string name;

        /// <summary>
        /// Short name for this format, which is used for GUI display
        /// </summary>
        private string shortDisplayName;

        private FormatId formatId;

        /// <summary>
        /// The format components that comprise this format.
        /// Will be treated as immutable
        /// </summary>
        private IReadOnlyList<FormatComponent> formatComponents;

        /// <summary>
        /// Private so every Format goes through MakeFormat and is registered in allFormats.
        /// </summary>
        private Format(string name, string displayName, string shortDisplayName,
            List<FormatComponent> formatComponents) {
            PriroraAssert.Assert(formatComponents != null);
            PriroraAssert.Assert(formatComponents.Count > 0);
            // Copies the caller's list so later changes to it do not alter this format's
            // components.
            this.formatComponents = new List<FormatComponent>(formatComponents);
            this.name = name;
            this.displayName = displayName;
            this.shortDisplayName = shortDisplayName;

            // Set the format for each component
            foreach (FormatComponent formatComponent in this.formatComponents) {
                // SetParentFormat asserts when a component already has a parent, so a component
                // cannot be shared between two formats.
                formatComponent.SetParentFormat(this);
            }

            // Must run after name and components are set, because the id is built from both.
            CreateFormatId();
        }

        /// <summary>
        /// Human readable long name of this format
        /// </summary>
        public string DisplayName {
            get { return displayName; }
        }

        /// <summary>
        /// Short name for this format, suitable for display on GUIs
        /// </summary>
        public string ShortDisplayName {
            get { return shortDisplayName; }
            set { shortDisplayName = value; }
        }

        /// <summary>
        /// Get a list of the format components for this format.
        /// The returned list is immutable.
        /// </summary>
        public IReadOnlyList<FormatComponent> FormatComponents {
            get { return formatComponents; }
        }

        /// <summary>
        /// The number of components in this format
        /// </summary>
        public int NumComponents => formatComponents.Count;

        /// <summary>
        /// Builds an ID for this format.
        /// </summary>
        private void CreateFormatId() {
            // The id holds the name and component count, so it is rebuilt whenever either changes.
            formatId = new FormatId(name, NumComponents);
        }

        /// <summary>
        /// Get a serialisable id for this format
        /// </summary>
        /// <returns></returns>
        public FormatId GetFormatId() {
            return formatId;
        }

        /// <summary>
        /// Get FormatInfo for this format
        /// </summary>
        /// <returns></returns>
        public FormatInfo GetFormatInfo() {
            return new FormatInfo(displayName, shortDisplayName, GetFormatId());
        }

        /// <summary>
        /// Get a FormatId for a known format. Can be null
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static FormatId GetFormatId(Format format) {
            return format == null ? FormatId.NoFormatId : format.GetFormatId();
        }

        /// <summary>
        /// Creates and registers a format under the lock, then raises FormatsChanged after the lock
        /// is released so handlers can call GetAllFormats or FindById without deadlocking.
        /// </summary>
        public static Format MakeFormat(string name, string displayName, string shortDisplayName,
            List<FormatComponent> formatComponents) {
            Format format;
            lock (syncObject) {
                format = new Format(name, displayName, shortDisplayName, formatComponents);
                allFormats.Add(format);
            }

            TriggerFormatChanged();
            return format;
        }

        /// <summary>
        /// Existing references stay usable but become an "Invalid" format with zero components, so
        /// FindById no longer matches the old id.
        /// </summary>
        public static void RemoveFormat(Format format) {
            lock (syncObject) {
                format.name = "Invalid";
                format.formatComponents = EmptyFormatComponentCollection;
                // Must follow the name and component change so the id reflects "Invalid" with a
                // count of zero.
                format.CreateFormatId();
                allFormats.Remove(format);
            }

            TriggerFormatChanged();
        }

        /// <summary>
        /// Shared empty component list used by removed formats.
        /// </summary>
        private static readonly ReadOnlyCollection<FormatComponent> EmptyFormatComponentCollection =
            new List<FormatComponent>().AsReadOnly();

        /// <summary>
        /// Get a list of all available Formats
        /// </summary>
        /// <returns>a new list, which you can do what you want with, containing references to all available formats</returns>
        public static List<Format> GetAllFormats() {
            // Copies the list under the lock so callers can enumerate it while other threads add
            // or remove formats.
            List<Format> ret;
            lock (syncObject) {
                ret = new List<Format>(allFormats);
            }

            return ret;
        }

        /// <summary>
        /// Find and return a format by its unique formatId.
        /// </summary>
        /// <param name="formatId">The id of the format to find</param>
        /// <returns>A reference to the format with that id, or null</returns>
        public static Format FindById(FormatId formatId) {
            // NoFormatId is handled up front so it never matches a registered format.
            if (formatId.Equals(FormatId.NoFormatId)) {
                return null;
            }

            lock (syncObject) {
                // Returns the first match, or null when no registered format has this id.
                return allFormats.Find(format => { return format.GetFormatId().Equals(formatId); });
            }
        }

        public override string ToString() {
            return DisplayName;
        }
    }
}
