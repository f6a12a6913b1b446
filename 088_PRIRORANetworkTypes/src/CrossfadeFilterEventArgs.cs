/*
 * Carries crossfade timing between the console and the Operator as event arguments that both
 * DataContract and protobuf can serialise, each member having a fixed protobuf number.
 * CrossfadeSettings holds the start, duration and switch point as doubles.
 * SlimlineCrossfadeSettings stores the same three values as short centiseconds, and can be built
 * from a CrossfadeSettings through its seconds setters. CrossfadeFilterValueEventArgs and
 * SlimlineCrossfadeFilterValueEventArgs each carry a three-level dictionary keyed by
 * AssignerRegularity, then AutoSection, then an int, with one of those two settings types at the
 * leaves. SetCrossfadeFilterValueEventArgs instead carries a list of item-and-settings pairs and
 * an update mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

using ProtoBuf;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
   //************************************************************************************************************
   /// <summary>
   /// Notification from the console to the Operator telling that cross fade filter has been updated.
   /// </summary>
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SetCrossfadeFilterValueEventArgs : ValueEventArgs
   {
      /// <summary>
      /// Protobuf member numbers identify these fields on the wire, so renumbering them breaks
      /// exchange with peers that use the current numbering; the same holds for every ProtoMember
      /// in this file.
      /// </summary>
      [ DataMember]
      [ ProtoMember(1)]
      private IReadOnlyList<ItemAndSettings> m_itemAndSettingsList;
      
      [ DataMember]
      [ ProtoMember(2)]
      private FilterUpdateMode m_updateMode;

      /// <summary>
      /// The item and Settings list
      /// </summary>
      public IReadOnlyList<ItemAndSettings> ItemAndSettingsList { get { return m_itemAndSettingsList; } }

      /// <summary>
      /// The Mode of the current update
      /// </summary>
      public FilterUpdateMode UpdateMode { get { return m_updateMode; } }

      /// <summary>
      /// Constructor for a single item
      /// </summary>
      /// <param name="updateItem">The item</param>
      /// <param name="settings">The settings</param>
      /// <param name="updateMode">The mode of the update</param>
      public SetCrossfadeFilterValueEventArgs(FilterUpdateItem updateItem, CrossfadeSettings settings, FilterUpdateMode updateMode) : 
         this(new List<ItemAndSettings> { new ItemAndSettings(updateItem, settings) }, updateMode)
      {
      }

      /// <summary>
      /// Keeps the caller's list by reference rather than copying it, so later changes the caller
      /// makes to that list show through ItemAndSettingsList. The single-item constructor reaches
      /// here with a fresh one-element list.
      /// </summary>
      public SetCrossfadeFilterValueEventArgs(List<ItemAndSettings> itemAndSettingsList, FilterUpdateMode updateMode)
      {
         m_itemAndSettingsList = itemAndSettingsList;
         m_updateMode = updateMode;
      }

      /// <summary>
      /// This parameterless constructor is required for DataContract serialization.
      /// </summary>
      public SetCrossfadeFilterValueEventArgs()
      {
         // Starting from an empty list lets ToString read Count on an instance made this way
         // instead of meeting a null list.
         m_itemAndSettingsList = new List<ItemAndSettings>();
      }

      /// <summary>
      /// Return a string version of this instance.
      /// </summary>
      /// <returns>A string version of this instance.</returns>
      public override string ToString()
      {
         // Appends only the number of pairs and the mode to the base text, not the settings
         // themselves.
         return base.ToString() + string.Format("Item and Settings count={0} Mode={1}", ItemAndSettingsList.Count, UpdateMode);
      }
   }

   //************************************************************************************************************
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public struct CrossfadeSettings
   {
      [DataMember]
      [ProtoMember(1)]
      double m_startTime;
      [DataMember]
      [ProtoMember(2)]
      double m_duration;
      [DataMember]
      [ProtoMember(3)]
      double m_switchAt;
 
      /// <summary>
      /// Plain accessors with no range checks: any double, negative included, is stored as given.
      /// </summary>
      public double StartTime   { get { return m_startTime; }   set { m_startTime = value; } }
      public double Duration    { get { return m_duration; }    set { m_duration = value; } }
      public double SwitchAt    { get { return m_switchAt; }    set { m_switchAt = value; } }

      /// <summary>
      /// Get the maximum fade time
      /// </summary>
      public double GetMaxCrossfadeTime() 
      {
         // Returns whichever ends later, the fade itself (start plus duration) or the switch
         // point. E.g. start 1.0, duration 2.0 and switch 2.5 give 3.0, while switch 4.0 gives
         // 4.0. On a tie the switch value is returned, which is the same number.
         if (m_startTime + m_duration > m_switchAt)
            return m_startTime + m_duration;
         else
            return m_switchAt;
      }

      public override string ToString()
      {
         // Uses each double's parameterless ToString, so the text follows the current culture's
         // number format.
         return "Start " + m_startTime.ToString() + " Duration " + m_duration.ToString() + " Switch@ " + m_switchAt.ToString();
      }
   }

   //************************************************************************************************************
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class CrossfadeFilterValueEventArgs : ValueEventArgs
   {
      [DataMember]
      [ ProtoMember(1)]
      private int? m_uniqueId;

      /// <summary>
      /// Nested lookup of regularity, then AutoSection, then an int key, down to the settings for
      /// that entry. Because CrossfadeSettings is a struct, each leaf is a value copy.
      /// </summary>
      [DataMember]
      [ ProtoMember(2)]
      private Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> m_settings;

      [DataMember]
      [ ProtoMember(3)]
      private bool m_refreshDataTable;

      /// <summary>
      /// This parameterless constructor is required for DataContract serialization.
      /// </summary>
      private CrossfadeFilterValueEventArgs()
      {
         // Private, so code outside the class can only build an instance through the public
         // constructor and must supply the settings dictionary there.
         m_settings = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>>();
      }

      public CrossfadeFilterValueEventArgs(Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int,CrossfadeSettings>>> settings, 
         int? uniqueId = null, 
         bool refreshDataTable = false)
      {
         m_settings = settings;
         m_uniqueId = uniqueId;
         m_refreshDataTable = refreshDataTable;
      }

      public Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> Settings { get { return m_settings; } }
     
      /// <summary>
      /// UniqueId is the only settable member; the Settings reference and RefreshDataTable are
      /// fixed once constructed.
      /// </summary>
      public int? UniqueId { get { return m_uniqueId; } set { m_uniqueId = value; } }

      public bool RefreshDataTable { get { return m_refreshDataTable; } }
   }
 
   //************************************************************************************************************
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SlimlineCrossfadeSettings : ICloneable
   {
      public const double DefaultStartTimeSeconds = 0.0;
      public const double DefaultDurationSeconds = 0.0;
      public const double DefaultSwitchAtSeconds = 0.0;

      /// <summary>
      /// Each centisecond default is its seconds default times 100, truncated to short, and each
      /// millisecond default is that times 10. This matches how the setters and getters below
      /// convert, and with the seconds defaults at 0.0 all of these are 0.
      /// </summary>
      const short DefaultStartTimeCentiseconds = (short)(SlimlineCrossfadeSettings.DefaultStartTimeSeconds * 100.0);
      const short DefaultDurationCentiseconds = (short)(DefaultDurationSeconds * 100.0);
      const short DefaultSwitchAtCentiseconds = (short)(DefaultSwitchAtSeconds * 100.0);

      public const int DefaultStartTimeMilliseconds = DefaultStartTimeCentiseconds * 10;
      public const int DefaultDurationMilliseconds = DefaultDurationCentiseconds * 10;
      public const int DefaultSwitchAtMilliseconds = DefaultSwitchAtCentiseconds * 10;

      #region Fields needing serialization
      /// <summary>
      /// The three timings are held as whole centiseconds in shorts, giving a range of -32768 to
      /// 32767 cs (about ±327 s) at a resolution of 10 ms.
      /// </summary>
      [DataMember]
      [ProtoMember(1)]
      private short m_startTimeCentiseconds;
      [DataMember]
      [ProtoMember(2)]
      private short m_durationCentiseconds;
      [DataMember]
      [ProtoMember(3)]
      private short m_switchAtCentiseconds;
      #endregion Fields needing serialization
      #region Construction
      public SlimlineCrossfadeSettings()
      {
         // Default constructor
      }
      /// <summary>
      /// Allow a class member in Slimline Settings to be initialised from a full-fat CrossfadeSettings.
      /// </summary>
      /// <param name="crossfadeSettings">The source object to initialise us from</param>
      public SlimlineCrossfadeSettings(CrossfadeSettings crossfadeSettings)
      {
         // Goes through the seconds setters, so the doubles are truncated to whole centiseconds
         // here; e.g. a StartTime of 1.234 becomes 123 cs.
         StartTimeSeconds = crossfadeSettings.StartTime;
         DurationSeconds = crossfadeSettings.Duration;
         SwitchAtSeconds = crossfadeSettings.SwitchAt;
      }
      #endregion Construction

      #region Only used by Operator
      public int StartTimeMilliseconds
      {
         get
         {
            // Milliseconds are derived, not stored, so the result is always a multiple of 10; e.g.
            // 123 cs reads as 1230 ms.
            return m_startTimeCentiseconds * 10;
         }
      }

      public int DurationMilliseconds
      {
         get
         {
            return m_durationCentiseconds * 10;
         }
      }

      public int SwitchAtMilliseconds
      {
         get
         {
            return m_switchAtCentiseconds * 10;
         }
      }
      #endregion Only used by Operator
      #region Other current uses
      public double StartTimeSeconds
      {
         get
         {
            // Dividing by 100.0 gives a double, so 123 cs reads back as 1.23 s.
            return m_startTimeCentiseconds / 100.0;
         }
         set
         {
            // Scales through decimal before the cast, so a value such as 0.29 gives 29 cs; scaling
            // the double directly yields 28.999999999999996, which the cast would truncate to 28.
            // The cast truncates toward zero, so 1.239 s still becomes 123 cs. A NaN or infinite
            // value makes the decimal conversion throw OverflowException.
            m_startTimeCentiseconds = (short)(double)((decimal)value * 100m);
         }
      }

      public double DurationSeconds
      {
         get
         {
            return m_durationCentiseconds / 100.0;
         }
         set
         {
            // Same decimal-based scaling and truncation toward zero as StartTimeSeconds.
            m_durationCentiseconds = (short)(double)((decimal)value * 100m);
         }
      }

      public double SwitchAtSeconds
      {
         get
         {
            return m_switchAtCentiseconds / 100.0;
         }
         set
         {
            // Same decimal-based scaling and truncation toward zero as StartTimeSeconds.
            m_switchAtCentiseconds = (short)(double)((decimal)value * 100m);
         }
      }
      #endregion Other current uses
      #region Methods
      public virtual object Clone()
      {
         // A shallow copy is enough because the only instance fields are the three shorts, so the
         // clone shares nothing with the original.
         return this.MemberwiseClone();
      }

      public int GetMaxCrossfadeTimeMilliseconds()
      {
         // Compares in centiseconds and scales to milliseconds only at the end; the sum of two
         // shorts is computed as int, so it cannot overflow. E.g. start 150, duration 200 and
         // switch 300 cs give 350 cs, returned as 3500 ms.
         if (m_startTimeCentiseconds + m_durationCentiseconds > m_switchAtCentiseconds)
            return (m_startTimeCentiseconds + m_durationCentiseconds) * 10;
         else
            return m_switchAtCentiseconds * 10;
      }

      public bool ContainsDefaultValues
      {
         get
         {
            // True only when all three fields equal the centisecond defaults. A freshly
            // constructed instance, whose fields start at 0, matches them while the seconds
            // defaults stay at 0.0.
            return m_startTimeCentiseconds == SlimlineCrossfadeSettings.DefaultStartTimeCentiseconds &&
                   m_durationCentiseconds == SlimlineCrossfadeSettings.DefaultDurationCentiseconds &&
                   m_switchAtCentiseconds == SlimlineCrossfadeSettings.DefaultSwitchAtCentiseconds;
         }
      }
      public bool FilterValuesMatch(SlimlineCrossfadeSettings other)
      {
         // A null argument counts as a mismatch rather than an error. Otherwise all three stored
         // centisecond values must be equal, so two inputs that truncate to the same centiseconds
         // compare as matching.
         if (other == null)
            return false;
         return m_durationCentiseconds == other.m_durationCentiseconds &&
                m_startTimeCentiseconds == other.m_startTimeCentiseconds &&
                m_switchAtCentiseconds == other.m_switchAtCentiseconds;
      }
      public override string ToString()
      {
         // Reports the raw stored centisecond values with a cs suffix, not seconds.
         return
            "Start:"+m_startTimeCentiseconds.ToString()+"cs "+
            "Duration:"+m_durationCentiseconds.ToString()+"cs "+
            "Switch@:"+m_switchAtCentiseconds.ToString()+"cs";
      }
      #endregion Methods
   }

   //************************************************************************************************************
   [DataContract(Namespace = "", IsReference = false)]
   [ProtoContract]
   public class SlimlineCrossfadeFilterValueEventArgs : ValueEventArgs
   {
      /// <summary>
      /// Uses the same three-level key layout as CrossfadeFilterValueEventArgs, but each leaf is a
      /// SlimlineCrossfadeSettings reference rather than a CrossfadeSettings value.
      /// </summary>
      [DataMember]
      [ ProtoMember(1)]
      private Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>> m_settings;

      /// <summary>
      /// This parameterless constructor is required for DataContract serialization.
      /// </summary>
      private SlimlineCrossfadeFilterValueEventArgs()
      {
         m_settings = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>>();
      }

      public SlimlineCrossfadeFilterValueEventArgs(Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>> settings)
      {
         // Keeps the caller's dictionary by reference, so the nested dictionaries and the settings
         // objects are shared rather than copied.
         m_settings = settings;
      }

      public Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>> Settings { get { return m_settings; } }
   }
}
