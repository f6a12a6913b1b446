/*
 * Defines two event-argument types that are exchanged as messages, each serializable by
 * protobuf-net and the data contract serializer. FileNavigatorAssignerArgs holds the state of a
 * two-pane browser: an enabled flag, and for each of the left and right sides a browse directory,
 * its listing and the available drives. FileCmdAssignerArgs holds one file command with up to
 * three arguments and file attributes, which in code only its constructors set, plus a settable
 * pane type. Both report that they cannot be considered immutable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// Class used in FileNavigator function.
    /// </summary>
    [ProtoContract]
    [DataContract]
    [ProtoInclude(100, typeof(OfflineConfig.OfflineConfigBrowserEventArgs))]
    [ProtoInclude(238, typeof(ProjectNavigatorAssignerArgs))]
    [ProtoInclude(239, typeof(PatchRoutingArgs.PatchRoutingFileNavigatorAssignerArgs))]
    public class FileNavigatorAssignerArgs : ValueEventArgs {
        /// <summary>
        /// Returns false because the lists and directory entries are public and settable.
        /// </summary>
        public override bool CanBeConsideredImmutable {
            get {
                return false;
            }
        }

        /// <summary>
        /// Starts all four lists empty so callers can add items straight away; the browse
        /// directories stay null until they are set.
        /// </summary>
        public FileNavigatorAssignerArgs ()
        {
            LhsDirItems = new List<DirItem> ();
            RhsDirItems = new List<DirItem> ();
            AvailableLhsDrives = new List<DriveItem> ();
            AvailableRhsDrives = new List<DriveItem> ();
        }

        #region Properties - default
        [ProtoMember (1)] [DataMember] public bool BrowserIsEnabled { get; set; }
        [ProtoMember (2)] [DataMember] public DirItem LhsBrowseDir { get; set; }
        [ProtoMember (3)] [DataMember] public List<DirItem> LhsDirItems { get; set; }
        /// <summary>
        /// Tag 4 stays taken by this member so data carrying it still maps. Highlighting is instead
        /// flagged on each entry through DirItem.IsServerHighlighted, which Show prints as an
        /// asterisk.
        /// </summary>
        [ProtoMember (4)] [DataMember][Obsolete ("Superseded by IsServerHighlighted in DirItem.")]
        public DirItem HighlightedLhsDirItem { get; set; }
        [ProtoMember (5)] [DataMember] public DirItem RhsBrowseDir { get; set; }
        [ProtoMember (6)] [DataMember] public List<DirItem> RhsDirItems { get; set; }
        [ProtoMember (7)] [DataMember] public List<DriveItem> AvailableLhsDrives { get; set; }
        [ProtoMember (8)] [DataMember] public List<DriveItem> AvailableRhsDrives { get; set; }
        #endregion

        /// <summary>
        /// Display text is the same short summary as ToString: the two browse paths and the enabled
        /// flag, without the item lists.
        /// </summary>
        public override string ToDisplayString ()
        {
            return ToString ();
        }

        public override string ToString ()
        {
            var sb = new StringBuilder ();
            // A missing browse directory prints as the word null, e.g.
            // "LhsDir=null,RhstDir=C:\Music,UIEnabled=True ".
            sb.AppendFormat (CultureInfo.InvariantCulture, "LhsDir={0},", (LhsBrowseDir == null) ? "null" : LhsBrowseDir.ItemFullPath);
            sb.AppendFormat (CultureInfo.InvariantCulture, "RhstDir={0},", (RhsBrowseDir == null) ? "null" : RhsBrowseDir.ItemFullPath);
            sb.AppendFormat (CultureInfo.InvariantCulture, "UIEnabled={0} ", BrowserIsEnabled);

            return sb.ToString ();
        }

        /// <summary>
        /// Writes a full dump to the console with every line prefixed by preamble. Entries are
        /// printed with DirItem.ToString, and a trailing asterisk marks an entry the server
        /// highlighted.
        /// </summary>
        public void Show (string preamble)
        {
            Console.WriteLine ("{0}Browser enabled: {1}", preamble, BrowserIsEnabled);
            Console.WriteLine ("{0}Lhs Browse Dir: {1}", preamble, LhsBrowseDir);
            Console.WriteLine ("{0}Lhs Dir Items:", preamble);
            // A null list, which the public setter allows, prints "No items." instead of throwing;
            // an empty list prints only the heading.
            if (LhsDirItems != null) {
                foreach (DirItem d in LhsDirItems) {
                    Console.WriteLine ("  {0}{1} {2}", preamble, d, d.IsServerHighlighted ? "*" : "");
                }
            } else {
                Console.WriteLine ("  {0}No items.", preamble);
            }

            Console.WriteLine ("{0}Rhs Browse Dir: {1}", preamble, RhsBrowseDir);
            Console.WriteLine ("{0}Rhs Dir Items:", preamble);
            if (RhsDirItems != null) {
                foreach (DirItem d in RhsDirItems) {
                    Console.WriteLine ("  {0}{1} {2}", preamble, d, d.IsServerHighlighted ? "*" : "");
                }
            } else {
                Console.WriteLine ("  {0}No items.", preamble);
            }
        }
    }

    /// <summary>
    /// Class used in FileAssigner function. Includes MediaBrowser <see cref="BrowserPaneType"/>.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class FileCmdAssignerArgs : ValueEventArgs {
        /// <summary>
        /// Tags 1 to 5 sit on readonly fields that only the constructors set in code; the
        /// serializers write these fields directly.
        /// </summary>
        [ProtoMember (1)] [DataMember] readonly FileCommand m_fileCommand;
        [ProtoMember (2)] [DataMember] readonly List<string> m_firstArgument;
        [ProtoMember (3)] [DataMember] readonly string m_secondArgument;
        [ProtoMember (4)] [DataMember] readonly List<string> m_thirdArgument;
        [ProtoMember (5)] [DataMember] readonly FileAttributes m_attributes;

        /// <summary>
        /// Returns false because the argument lists are handed out as mutable List instances.
        /// </summary>
        public override bool CanBeConsideredImmutable {
            get {
                return false;
            }
        }

        public FileCommand FileCmd {
            get {
                return m_fileCommand;
            }
        }

        public List<string> FirstArgument
        {
            get
            {
                return m_firstArgument;
            }
        }

        public string SecondArgument
        {
            get
            {
                return m_secondArgument;
            }
        }

        public List<string> ThirdArgument
        {
            get
            {
                return m_thirdArgument;
            }
        }

        public FileAttributes Attributes
        {
            get
            {
                return m_attributes;
            }
        }

        #region Properties - default
        /// <summary>
        /// PaneType is the only member that can change after construction.
        /// </summary>
        [ProtoMember (6)] [DataMember] public BrowserPaneType PaneType { get; set; }
        #endregion

        /// <summary>
        /// The overloads fill the arguments from left to right, and any argument not passed stays
        /// null. A single string passed for the first or third argument is wrapped in a one-element
        /// list.
        /// </summary>
        public FileCmdAssignerArgs (FileCommand cmd)
        {
            m_fileCommand = cmd;
        }

        public FileCmdAssignerArgs (FileCommand cmd, string firstArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = new List<string> {firstArg};
        }

        public FileCmdAssignerArgs (FileCommand cmd, List<string> firstArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
        }

        public FileCmdAssignerArgs (FileCommand cmd, List<string> firstArg, FileAttributes attributes)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
            m_attributes = attributes;
        }

        public FileCmdAssignerArgs (FileCommand cmd, string firstArg, string secondArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = new List<string> {firstArg};
            m_secondArgument = secondArg;
        }

        public FileCmdAssignerArgs (FileCommand cmd, List<string> firstArg, string secondArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
            m_secondArgument = secondArg;
        }

        public FileCmdAssignerArgs (FileCommand cmd, List<string> firstArg, string secondArg, string thirdArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
            m_secondArgument = secondArg;
            m_thirdArgument = new List<string> {thirdArg};
        }

        public FileCmdAssignerArgs (FileCommand cmd, List<string> firstArg, string secondArg, List<string> thirdArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
            m_secondArgument = secondArg;
            m_thirdArgument = thirdArg;
        }

        /// <summary>
        /// Unlike the other constructors, this one starts the first and third argument lists empty
        /// rather than null.
        /// </summary>
        public FileCmdAssignerArgs() {
            m_firstArgument = new List<string>();
            m_thirdArgument = new List<string>();
        }

        /// <summary>
        /// Joins each list with commas and shows a null list as nothing. E.g. first arguments a and
        /// b, second x and no third give ": arg1=a,b: arg2=x: arg3=" after the command.
        /// </summary>
        public override string ToDisplayString()
        {
            return "Cmd= " + m_fileCommand + ": arg1=" + (m_firstArgument == null ? "" : string.Join (",", m_firstArgument.ToArray ())) +
                   ": arg2=" + m_secondArgument + ": arg3=" + (m_thirdArgument == null ? "" : string.Join (",", m_thirdArgument.ToArray ()));
        }
    }
}
