/*
 * Stores crossfade timings (start, duration and switch-at) for each filterable regularity, auto
 * section and regular, and keeps them compact. A section is null when every regular uses defaults,
 * a one-element array when all regulars share one value, and a full per-regular array otherwise.
 * Every setter expands the section, writes the value, drops default elements, tries to collapse
 * the section again under m_settingsLock, and clears the cached maximum crossfade time. Clone,
 * ConfigureFromFilter and serialisation all pass through the slimline event-args form.
 * SetFilterToConform reshapes sections as paths are shown or hidden, using a cache of common
 * values that UpdateOnFilterChanged invalidates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using System.Linq;
using PRIRORA.Severity;

using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.GenericFunctionLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Snapshots
{
	/// <summary>
	/// Only the two event-args members carry DataMember/ProtoMember. The jagged settings arrays are
	/// never written directly, so the serialisation callbacks at the end of the class must convert
	/// to and from the event-args form.
	/// </summary>
	[DataContract]
	[ProtoContract]
	public class CrossfadeFilter : FilterBasics, ICloneable, ICanBeSetToConform
	{
		/// <summary>
		/// These enum names are used only by Show, for labels and column widths. Show indexes them
		/// by the enum's integer value, as in s_regularityNames[(int)showReg].
		/// </summary>
		private static readonly string[] s_regularityNames = Enum.GetNames( typeof( AssignerRegularity ) );
		private static readonly string[] s_sectionNames = Enum.GetNames( typeof( AutoSection ) );
		/// <summary>
		/// Errors and verbose diagnostics from this class go to this source. Verbose calls that
		/// build strings are guarded by Switch.ShouldTrace, so the formatting cost is paid only
		/// when verbose tracing is on.
		/// </summary>
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource( "CrossfadeFilter" );

		/// <summary>
		/// Indexed as [regularity index][auto section index][regular]. A null section means every
		/// regular has default (zero) timings. A length-1 section holds one value shared by every
		/// regular. A longer section has one slot per regular, where a null slot means defaults.
		/// </summary>
		private SlimlineCrossfadeSettings[][][] m_settings;
		/// <summary>
		/// Cached result of GetMaxCrossfadeTimeMilliseconds. Null means it must be recomputed, and
		/// every setter and configure method resets it to null.
		/// </summary>
		private int? m_maxCrossfadeTime;
		/// <summary>
		/// This field is not readonly because OnDeserializing must replace it. The helper methods
		/// take the lock again while their callers already hold it, which works because a C# lock
		/// is re-entrant on the same thread.
		/// </summary>
		private object m_settingsLock = new object();

		/// <summary>
		/// Filled only when a deserialised stream carries the full, non-slimline form.
		/// OnSerialising always clears it, so only the slimline form is written out.
		/// </summary>
		[DataMember]
		[ProtoMember( 1 )]
		private CrossfadeFilterValueEventArgs m_valueEventArgsForSerialising;
		/// <summary>
		/// Holds a value only between OnSerialising and OnSerialised, and between deserialisation
		/// and OnDeseriaised. At all other times it is null.
		/// </summary>
		[DataMember]
		[ProtoMember( 2 )]
		private SlimlineCrossfadeFilterValueEventArgs m_slimlineValueEventArgsForSerialising;

		// cache of settings as if current state had all convergence regulars

		SlimlineCrossfadeSettings[][] m_settingsForAllRegulars;
		/// <summary>
		/// True when every entry of m_settingsForAllRegulars is null. UpdateOnFilterChanged uses it
		/// to skip the clearing loop, and SetFilterToConform sets it false when it builds a cache
		/// entry.
		/// </summary>
		bool m_cachedSettingsArraysAllNull;
		/// <summary>
		/// Shared default instance. The SetFilterToConform cache uses it to record that the
		/// displayed regulars of a section all have default timings.
		/// </summary>
		static readonly SlimlineCrossfadeSettings s_defaultCrossfadeSettings = new SlimlineCrossfadeSettings();

		/// <summary>
		/// Carries no data. Handlers are expected to read the filter's current values themselves.
		/// </summary>
		public class CrossfadeFilterChangedEventArgs : EventArgs
		{
			public CrossfadeFilterChangedEventArgs()
			{
			}
		}

		/// <summary>
		/// The serialisation holders start null, and every settings section starts null, meaning
		/// all defaults.
		/// </summary>
		public CrossfadeFilter()
		{
			m_valueEventArgsForSerialising = null;
			m_slimlineValueEventArgsForSerialising = null;
			AllocateStorageAndInitialise();
		}

		/// <summary>
		/// Rebuilds empty storage. The regularity level and each section array are allocated, but
		/// every section entry stays null, so all timings read as defaults. The all-regulars cache
		/// is also dropped. Configure and deserialisation call this first, so stale sections never
		/// survive a reload.
		/// </summary>
		private void AllocateStorageAndInitialise()
		{
			lock ( m_settingsLock )
			{
				m_settings = new SlimlineCrossfadeSettings[NumFilterableRegularities][][];
				m_settingsForAllRegulars = new SlimlineCrossfadeSettings[NumFilterableRegularities][];
				for ( int i = 0; i < NumFilterableRegularities; ++i )
				{
					m_settings[ i ] = new SlimlineCrossfadeSettings[NumFilterableAutosections][];
				}
			}
			m_cachedSettingsArraysAllNull = true;
		}

		/// <summary>
		/// Copies by going out to the slimline event args and back in. The clone therefore gets the
		/// same compact section layout through ConfigureFromSlimlineValueEventArgs.
		/// </summary>
		public virtual object Clone()
		{
			CrossfadeFilter clone = new CrossfadeFilter();
			clone.ConfigureFromSlimlineValueEventArgs( GetSlimlineValueEventArgs() );
			return clone;
		}

		/// <summary>
		/// Makes the section a one-element array holding null. An existing one-element array is
		/// kept as it is, while a null or longer array is replaced and its contents discarded.
		/// Callers must write slot 0 afterwards.
		/// </summary>
		private void EnsureSingleRegularitySection( AssignerRegularity regularity, AutoSection section )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );

			lock ( m_settingsLock )
			{
				if ( m_settings[ regularityIndex ][ autoSectionIndex ] == null ||
				   m_settings[ regularityIndex ][ autoSectionIndex ].Length != 1 )
				{
					m_settings[ regularityIndex ][ autoSectionIndex ] = new SlimlineCrossfadeSettings[] { null };
				}
			}
		}

		/// <summary>
		/// Makes the section a full per-regular array of RegularArrayLength entries, all null when
		/// newly created. A one-element section is expanded by cloning its shared value into every
		/// slot from AssignerRegularityHelper.Min upward, so each regular still reads the value it
		/// saw before. Slots below Min stay null.
		/// </summary>
		private void EnsureCompleteRegularitySection( AssignerRegularity regularity, AutoSection section )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );
			int arrayLength = RegularArrayLength( regularity );

			lock ( m_settingsLock )
			{
				if ( m_settings[ regularityIndex ][ autoSectionIndex ] == null )
				{
					m_settings[ regularityIndex ][ autoSectionIndex ] = new SlimlineCrossfadeSettings[ arrayLength ];
				}
				else if ( m_settings[ regularityIndex ][ autoSectionIndex ].Length != arrayLength )
				{
					// Only the length-1 compact form is expected here. Any other mismatched length
					// is traced but still replaced by a fresh full array, after slot 0 is copied
					// outwards.
					if ( m_settings[ regularityIndex ][ autoSectionIndex ].Length != 1 )
					{
						s_trace.TraceEvent( TraceEventType.Error, 0, "EnsureCompleteRegularitySection: Unexpected length when expanding array!" );
					}

					SlimlineCrossfadeSettings previousValue = m_settings[ regularityIndex ][ autoSectionIndex ][ 0 ];
					m_settings[ regularityIndex ][ autoSectionIndex ] = new SlimlineCrossfadeSettings[ arrayLength ];
					if ( previousValue != null )
					{
						// For data-fs, extend to include zero elements. For other regularities start at index 1
						for ( int regularIndex = AssignerRegularityHelper.Min( regularity ); regularIndex < arrayLength; ++regularIndex )
						{
							// Each slot gets its own clone because setters change elements in
							// place. If the slots shared one object, setting one regular would
							// change them all.
							m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ] = (SlimlineCrossfadeSettings) previousValue.Clone();
						}
					}
					else
					{
						// The new full array is left entirely null, which reads as defaults for
						// every regular.
						s_trace.TraceEvent( TraceEventType.Error, 0, "EnsureCompleteRegularitySection: Unexpected null value in single element array!" );
					}
				}
			}
		}

		/// <summary>
		/// Returns a full section to compact form when all regulars in the loop range have equal
		/// start, duration and switch-at values, with null matching only null. If the common value
		/// is null or default, the section becomes null. Otherwise it becomes a one-element array
		/// holding that value. For example, three regulars each at 2000/500/0 ms collapse to one
		/// shared element. A one-element section holding null or defaults becomes null.
		/// </summary>
		private void CheckCollapseRegularitySection( AssignerRegularity regularity, AutoSection section )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );

			lock ( m_settingsLock )
			{
				if ( m_settings[ regularityIndex ][ autoSectionIndex ] != null )
				{
					if ( m_settings[ regularityIndex ][ autoSectionIndex ].Length > 1 )
					{
						bool collapsible = true;
						int loopStart = RegularLoopStart( regularity );
						int loopEnd = RegularLoopEnd( regularity );
						{
							// Every regular is compared with the first regular of the loop range.
							// A single mismatch stops the scan and leaves the section in full
							// form.
							SlimlineCrossfadeSettings first = m_settings[ regularityIndex ][ autoSectionIndex ][ loopStart ];
							for ( int regular = loopStart; regular <= loopEnd; ++regular )
							{
								SlimlineCrossfadeSettings second = m_settings[ regularityIndex ][ autoSectionIndex ][ regular ];
								if ( ( first == null && second != null ) || ( first != null && second == null ) )
								{
									collapsible = false;
									break;
								}
								else if ( first != null )
								{
									// Only these three millisecond values decide equality here.
									// Unlike FilterValuesMatch, a null element does not match a
									// default-valued one.
									if ( first.StartTimeMilliseconds != second.StartTimeMilliseconds ||
										 first.DurationMilliseconds != second.DurationMilliseconds ||
										 first.SwitchAtMilliseconds != second.SwitchAtMilliseconds )
									{
										collapsible = false;
										break;
									}
								}
							}
							if ( collapsible )
							{
								if ( first == null || first.ContainsDefaultValues )
								{
									m_settings[ regularityIndex ][ autoSectionIndex ] = null;
								}
								else
								{
									// If the settings are common, remove extraneous entries, converting the array to have a single value global table
									EnsureSingleRegularitySection( regularity, section );
									// EnsureSingleRegularitySection has just replaced the longer
									// array with a fresh [null], so the shared value is written
									// into slot 0 here.
									m_settings[ regularityIndex ][ autoSectionIndex ][ 0 ] = first;
								}
							}
						}
					}
					else if ( m_settings[ regularityIndex ][ autoSectionIndex ][ 0 ] == null || m_settings[ regularityIndex ][ autoSectionIndex ][ 0 ].ContainsDefaultValues )
					{
						m_settings[ regularityIndex ][ autoSectionIndex ] = null;
					}
				}
			}
		}

		/// <summary>
		/// Compares two settings, treating null as equal to any default-valued settings. Reference
		/// equality is checked first, which also covers the case where both are null. Two non-null
		/// settings are compared by their own FilterValuesMatch.
		/// </summary>
		private static bool FilterValuesMatch( SlimlineCrossfadeSettings first, SlimlineCrossfadeSettings second )
		{
			if ( first == second )
			{
				return true;
			}
			else if ( first == null )
			{
				Debug.Assert( second != null );
				return second.ContainsDefaultValues;
			}
			else if ( second == null )
			{
				Debug.Assert( first != null );
				return first.ContainsDefaultValues;
			}
			else
			{
				return first.FilterValuesMatch(second);
			}
		}

		/// <summary>
		/// Precondition: the section array already exists at full length, because callers run
		/// EnsureCompleteRegularitySection first, and regular must be within its bounds.
		/// </summary>
		private void CreateElementIfNull( AssignerRegularity regularity, int regular, AutoSection section )
		{
			// To create section only null checking is needed, as all sections are initialised fully when created
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );

			lock ( m_settingsLock )
			{
				if ( m_settings[ regularityIndex ][ autoSectionIndex ][ regular ] == null )
				{
					m_settings[ regularityIndex ][ autoSectionIndex ][ regular ] = new SlimlineCrossfadeSettings();
				}
			}
		}

		/// <summary>
		/// Precondition: the element is non-null, because callers create or assign it just before.
		/// Resetting a default element to null keeps the rule that null means defaults, which lets
		/// CheckCollapseRegularitySection collapse the section.
		/// </summary>
		private void ClearElementIfDefault( AssignerRegularity regularity, int regular, AutoSection section )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );

			lock ( m_settingsLock )
			{
				if ( m_settings[ regularityIndex ][ autoSectionIndex ][ regular ].ContainsDefaultValues )
				{
					m_settings[ regularityIndex ][ autoSectionIndex ][ regular ] = null;
				}
			}
		}

		/// <summary>
		/// Copies every regular's three timings from one section to another by using the public
		/// getters and setters. The millisecond values are divided by 1000.0 to give the seconds
		/// the setters take. Each setter call expands and re-collapses the destination, so it ends
		/// in compact form whenever the values allow.
		/// </summary>
		public void CopySettingsAutoSectionToAutoSection( AutoSection sourceAutoSection, AutoSection destAutoSection )
		{
			foreach ( AssignerRegularity regularity in s_indexToRegularity )
			{
				for ( int regular = RegularLoopStart( regularity ), loopEnd = RegularLoopEnd( regularity ) ; regular <= loopEnd ; ++regular )
				{
					SetStartTimeSeconds(regularity, regular, destAutoSection, GetStartTimeMilliseconds( regularity, regular, sourceAutoSection )/1000.0);
					SetDurationSeconds(regularity, regular, destAutoSection, GetDurationMilliseconds(regularity, regular, sourceAutoSection)/1000.0);
					SetSwitchAtSeconds(regularity, regular, destAutoSection, GetSwitchAtMilliseconds(regularity, regular, sourceAutoSection)/1000.0);
				}
			}
		}

		/// <summary>
		/// Reads one regular's start time in milliseconds. A null section or null element gives 0.
		/// </summary>
		public int GetStartTimeMilliseconds( AssignerRegularity regularity, int regular, AutoSection section )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );
			// A cell outside the filterable sets has no settings: it starts and switches at once, with no fade.
			if ( regularityIndex < 0 || autoSectionIndex < 0 )
			{
				return 0;
			}

			lock ( m_settingsLock )
			{
				if ( m_settings[ regularityIndex ][ autoSectionIndex ] == null )
				{
					return 0;
				}
				// A regular past the end of the section falls back to slot 0. For example, with a
				// one-element section, a request for regular 5 reads slot 0, the value shared by
				// every regular.
				int regularIndex = regular < m_settings[ regularityIndex ][ autoSectionIndex ].Length ? regular : 0;
				if ( m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ] == null )
				{
					return 0;
				}
				return m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ].StartTimeMilliseconds;
			}
		}

		/// <summary>
		/// Sets the start time for one regular or, when regular is null, for every regular in the
		/// loop range. The section is first expanded to full form so each slot can be written.
		/// Afterwards, default elements are cleared and the section is collapsed, so a uniform
		/// value ends as a one-element array.
		/// </summary>
		public void SetStartTimeSeconds( AssignerRegularity regularity, int? regular, AutoSection section, double start )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );
			lock ( m_settingsLock )
			{
				if ( regular != null )
				{
					EnsureCompleteRegularitySection( regularity, section );
					CreateElementIfNull( regularity, (int) regular, section );
					m_settings[ regularityIndex ][ autoSectionIndex ][ (int) regular ].StartTimeSeconds = start;
					ClearElementIfDefault( regularity, (int) regular, section );
					// Collapsing after each single change keeps the section compact. A regular
					// that now matches all the others brings the section back to one shared
					// element.
					CheckCollapseRegularitySection( regularity, section );
				}
				else
				{
					EnsureCompleteRegularitySection( regularity, section );

					int loopEnd = RegularLoopEnd( regularity );
					for ( int regularIndex = RegularLoopStart( regularity ); regularIndex <= loopEnd ; ++regularIndex )
					{
						CreateElementIfNull( regularity, regularIndex, section );
						m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ].StartTimeSeconds = start;
						ClearElementIfDefault( regularity, regularIndex, section );
					}

					// Collapse runs once after the whole loop. Since every regular now holds the
					// same value, the section becomes one element, or null if the value is
					// default.
					CheckCollapseRegularitySection( regularity, section );
				}
				// Any timing change can move the maximum, so the cached maximum is dropped.
				m_maxCrossfadeTime = null;
			}
		}

		/// <summary>
		/// Reads one regular's duration in milliseconds. It follows the same lookup as
		/// GetStartTimeMilliseconds, including the slot-0 fallback and 0 for a null section or
		/// element.
		/// </summary>
		public int GetDurationMilliseconds( AssignerRegularity regularity, int regular, AutoSection section )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );
			// A cell outside the filterable sets has no settings: it starts and switches at once, with no fade.
			if ( regularityIndex < 0 || autoSectionIndex < 0 )
			{
				return 0;
			}

			lock ( m_settingsLock )
			{
				if ( m_settings[ regularityIndex ][ autoSectionIndex ] == null )
				{
					return 0;
				}
				int regularIndex = regular < m_settings[ regularityIndex ][ autoSectionIndex ].Length ? regular : 0;
				if ( m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ] == null )
				{
					return 0;
				}
				return m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ].DurationMilliseconds;
			}
		}

		/// <summary>
		/// Sets the duration for one regular, or for all regulars when regular is null. It uses the
		/// same expand, write, clear-default and collapse sequence as SetStartTimeSeconds.
		/// </summary>
		public void SetDurationSeconds( AssignerRegularity regularity, int? regular, AutoSection section, double duration )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );

			lock ( m_settingsLock )
			{
				if ( regular != null )
				{
					EnsureCompleteRegularitySection( regularity, section );
					CreateElementIfNull( regularity, (int) regular, section );
					m_settings[ regularityIndex ][ autoSectionIndex ][ (int) regular ].DurationSeconds = duration;
					ClearElementIfDefault( regularity, (int) regular, section );
					CheckCollapseRegularitySection( regularity, section );
				}
				else
				{
					EnsureCompleteRegularitySection( regularity, section );

					int loopEnd = RegularLoopEnd( regularity );
					for ( int regularIndex = RegularLoopStart( regularity ); regularIndex <= loopEnd; ++regularIndex )
					{
						CreateElementIfNull( regularity, regularIndex, section );
						m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ].DurationSeconds = duration;
						ClearElementIfDefault( regularity, regularIndex, section );
					}

					CheckCollapseRegularitySection( regularity, section );
				}
				m_maxCrossfadeTime = null;
			}
		}

		/// <summary>
		/// Reads one regular's switch-at time in milliseconds, with the same fallbacks as the other
		/// two getters.
		/// </summary>
		public int GetSwitchAtMilliseconds( AssignerRegularity regularity, int regular, AutoSection section )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );
			// A cell outside the filterable sets has no settings: it starts and switches at once, with no fade.
			if ( regularityIndex < 0 || autoSectionIndex < 0 )
			{
				return 0;
			}

			lock ( m_settingsLock )
			{
				if ( m_settings[ regularityIndex ][ autoSectionIndex ] == null )
				{
					return 0;
				}
				int regularIndex = regular < m_settings[ regularityIndex ][ autoSectionIndex ].Length ? regular : 0;
				if ( m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ] == null )
				{
					return 0;
				}
				return m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ].SwitchAtMilliseconds;
			}
		}

		/// <summary>
		/// Sets the switch-at time for one regular, or for all regulars when regular is null. It
		/// uses the same sequence as SetStartTimeSeconds.
		/// </summary>
		public void SetSwitchAtSeconds( AssignerRegularity regularity, int? regular, AutoSection section, double switchAt )
		{
			int regularityIndex = RegularityToIndex( regularity );
			int autoSectionIndex = AutoSectionToIndex( section );

			lock ( m_settingsLock )
			{
				if ( regular != null )
				{
					EnsureCompleteRegularitySection( regularity, section );
					CreateElementIfNull( regularity, (int) regular, section );
					m_settings[ regularityIndex ][ autoSectionIndex ][ (int) regular ].SwitchAtSeconds = switchAt;
					ClearElementIfDefault( regularity, (int) regular, section );
					CheckCollapseRegularitySection( regularity, section );
				}
				else
				{
					EnsureCompleteRegularitySection( regularity, section );

					int loopEnd = RegularLoopEnd( regularity );
					for ( int regularIndex = RegularLoopStart( regularity ); regularIndex <= loopEnd; ++regularIndex )
					{
						CreateElementIfNull( regularity, regularIndex, section );
						m_settings[ regularityIndex ][ autoSectionIndex ][ regularIndex ].SwitchAtSeconds = switchAt;
						ClearElementIfDefault( regularity, regularIndex, section );
					}

					CheckCollapseRegularitySection( regularity, section );
				}
				m_maxCrossfadeTime = null;
			}
		}

		/// <summary>
		/// Rebuilds all sections from the full form, in which every regular has its own entry.
		/// Regularities and sections that are not automation-filterable are skipped. Each entry is
		/// written into an expanded section and the section is re-collapsed, so the stored layout
		/// is compact again.
		/// </summary>
		private void ConfigureFromValueEventArgs( CrossfadeFilterValueEventArgs valueEventArgs )
		{
			lock ( m_settingsLock )
			{
				AllocateStorageAndInitialise();

				foreach ( KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> regularityAndSettings in valueEventArgs.Settings )
				{
					if ( AssignerRegularityHelper.AutomationFilterable( regularityAndSettings.Key ) )
					{
						int regularityIndex = RegularityToIndex( regularityAndSettings.Key );
						foreach ( KeyValuePair<AutoSection, Dictionary<int, CrossfadeSettings>> autoSectionAndSettings in regularityAndSettings.Value )
						{
							if ( AutoSectionHelper.AutomationFilterable( autoSectionAndSettings.Key ) )
							{
								int autoSectionIndex = AutoSectionToIndex( autoSectionAndSettings.Key );
								foreach ( KeyValuePair<int, CrossfadeSettings> regularAndSettings in autoSectionAndSettings.Value )
								{
									//we need the array of correct length to restore the settings, which are all different so have to
									// be added
									EnsureCompleteRegularitySection( regularityAndSettings.Key, autoSectionAndSettings.Key );
									// Regular keys outside the section array are ignored, so
									// malformed input cannot index past the end.
									if ( regularAndSettings.Key >= 0 && regularAndSettings.Key < m_settings[ regularityIndex ][ autoSectionIndex ].Length )
									{
										m_settings[ regularityIndex ][ autoSectionIndex ][ regularAndSettings.Key ] = new SlimlineCrossfadeSettings(regularAndSettings.Value);
										ClearElementIfDefault( regularityAndSettings.Key, regularAndSettings.Key, autoSectionAndSettings.Key );
									}
									// Collapse runs after every entry. A section collapsed by one
									// entry is expanded again by EnsureCompleteRegularitySection
									// for the next, which clones slot 0 back out.
									CheckCollapseRegularitySection( regularityAndSettings.Key, autoSectionAndSettings.Key );
								}
							}
						}
					}
				}
				m_maxCrossfadeTime = null;
			}
		}

		/// <summary>
		/// Rebuilds all sections from the slimline form produced by GetSlimlineValueEventArgs. The
		/// element objects from the event args are stored directly, without copying.
		/// </summary>
		private void ConfigureFromSlimlineValueEventArgs( SlimlineCrossfadeFilterValueEventArgs valueEventArgs )
		{
			lock ( m_settingsLock )
			{
				AllocateStorageAndInitialise();

				foreach ( KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>> regularityAndSettings in valueEventArgs.Settings )
				{
					if ( AssignerRegularityHelper.AutomationFilterable( regularityAndSettings.Key ) )
					{
						int regularityIndex = RegularityToIndex( regularityAndSettings.Key );
						foreach ( KeyValuePair<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>> autoSectionAndSettings in regularityAndSettings.Value )
						{
							if ( AutoSectionHelper.AutomationFilterable( autoSectionAndSettings.Key ) )
							{
								int autoSectionIndex = AutoSectionToIndex( autoSectionAndSettings.Key );
								// A section with exactly one entry is stored as the shared value,
								// whatever regular key that entry carries. This is why
								// GetSlimlineValueEventArgs makes sure a full section never
								// exports exactly one entry.
								if ( autoSectionAndSettings.Value.Count == 1 )
								{
									//we need the array of length one to restore the settings, which are all the same so no need for more
									EnsureSingleRegularitySection( regularityAndSettings.Key, autoSectionAndSettings.Key );
									m_settings[ regularityIndex ][ autoSectionIndex ][ 0 ] = autoSectionAndSettings.Value.First().Value;
								}
								else
								{
									//we need the array of correct length to restore the settings, which are all different so have to
									// be added
									EnsureCompleteRegularitySection( regularityAndSettings.Key, autoSectionAndSettings.Key );
									foreach ( KeyValuePair<int, SlimlineCrossfadeSettings> regularAndSettings in autoSectionAndSettings.Value )
									{
										if ( regularAndSettings.Key >= 0 && regularAndSettings.Key < m_settings[ regularityIndex ][ autoSectionIndex ].Length )
										{
											m_settings[ regularityIndex ][ autoSectionIndex ][ regularAndSettings.Key ] = regularAndSettings.Value;
											ClearElementIfDefault( regularityAndSettings.Key, regularAndSettings.Key, autoSectionAndSettings.Key );
										}
									}
									// Collapse runs once after all entries are written. Regulars
									// missing from the dictionary stay null and read as defaults.
									CheckCollapseRegularitySection( regularityAndSettings.Key, autoSectionAndSettings.Key );
								}
							}
						}
					}
				}

				m_maxCrossfadeTime = null;
			}
		}

		/// <summary>
		/// The other filter is read under its own lock, and this filter is then written under this
		/// one. The two locks are never held together.
		/// </summary>
		public void ConfigureFromFilter( CrossfadeFilter filter )
		{
			ConfigureFromSlimlineValueEventArgs( filter.GetSlimlineValueEventArgs() );
			m_maxCrossfadeTime = null;
		}

		/// <summary>
		/// Exports the full form. Every automation-filterable regularity gets every filterable
		/// section, and every regular in the loop range gets an explicit entry, with zeros for
		/// defaults. When globalFilter is given, only sections it inquires of and does not hide are
		/// exported. forceDataTableRefresh is passed through to the event args.
		/// </summary>
		public CrossfadeFilterValueEventArgs GetValueEventArgs( ISnapshotFilter globalFilter = null, bool forceDataTableRefresh = false )
		{
			lock ( m_settingsLock )
			{
				Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> v = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>>();
				foreach ( AssignerRegularity regularity in Enum.GetValues( typeof( AssignerRegularity ) ) )
				{
					if ( AssignerRegularityHelper.AutomationFilterable( regularity ) )
					{
						int regularityIndex = RegularityToIndex( regularity );
						Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>> autoSections = new Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>();
						foreach ( AutoSection section in AutoSectionHelper.AllAutomationFilterableAutoSections )
						{
							if (globalFilter == null || 
								(globalFilter.InquiredOf(regularity, section) && !globalFilter.SectionHidden(section)))
							{
								Dictionary<int, CrossfadeSettings> regularToSettings = new Dictionary<int, CrossfadeSettings>();
								int autoSectionIndex = AutoSectionToIndex( section );
								for ( int reg = RegularLoopStart( regularity ), loopEnd = RegularLoopEnd( regularity ); reg <= loopEnd; ++reg )
								{
									// A null or one-element section is read from slot 0 for every
									// regular. Only a full section is indexed by the regular
									// itself.
									int regIndex = 0;
									if ( m_settings[ regularityIndex ][ autoSectionIndex ] != null && m_settings[ regularityIndex ][ autoSectionIndex ].Length > 1 )
									{
										regIndex = reg;
									}
									double startSeconds = 0.0;
									double durationSeconds = 0.0;
									double switchAtSeconds = 0.0;

									if ( m_settings[ regularityIndex ][ autoSectionIndex ] != null && m_settings[ regularityIndex ][ autoSectionIndex ][ regIndex ] != null )
									{
										startSeconds = m_settings[ regularityIndex ][ autoSectionIndex ][ regIndex ].StartTimeSeconds;
										durationSeconds = m_settings[ regularityIndex ][ autoSectionIndex ][ regIndex ].DurationSeconds;
										switchAtSeconds = m_settings[ regularityIndex ][ autoSectionIndex ][ regIndex ].SwitchAtSeconds;
									}

									regularToSettings.Add( reg, new CrossfadeSettings { StartTime = startSeconds, Duration = durationSeconds, SwitchAt = switchAtSeconds } );
								}
								// This dictionary is empty only when the regularity's loop range
								// is empty. In that case the section is left out.
								if ( regularToSettings.Count > 0 )
								{
									autoSections.Add( section, regularToSettings );
								}
							}
						}
						if ( autoSections.Count > 0 )
						{
							v.Add( regularity, autoSections );
						}
					}
				}
				return new CrossfadeFilterValueEventArgs(v, refreshDataTable: forceDataTableRefresh);
			}
		}

		/// <summary>
		/// Exports the compact form. Null sections are left out. A one-element section is exported
		/// as a single entry under key 0, and a full section as its non-null slots from Min upward.
		/// The objects are handed out as they are, without copying. globalFilter limits sections as
		/// in GetValueEventArgs.
		/// </summary>
		public SlimlineCrossfadeFilterValueEventArgs GetSlimlineValueEventArgs( ISnapshotFilter globalFilter = null )
		{
			lock ( m_settingsLock )
			{
				Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>> v = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>>();
				foreach ( AssignerRegularity regularity in AssignerRegularityHelper.AllAutomationFilterableAssignerRegularities )
				{
					int regularityIndex = RegularityToIndex( regularity );
					int minReg = AssignerRegularityHelper.Min(regularity);
					Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>> section = new Dictionary<AutoSection, Dictionary<int, SlimlineCrossfadeSettings>>();
					foreach ( AutoSection autoSection in AutoSectionHelper.AllAutomationFilterableAutoSections )
					{
						int autoSectionIndex = AutoSectionToIndex( autoSection );
						SlimlineCrossfadeSettings[] settings = m_settings[ regularityIndex ][ autoSectionIndex ];
						if ( settings != null )
						{
							if ( globalFilter == null ||
							(globalFilter.InquiredOf( regularity, autoSection ) && !globalFilter.SectionHidden( autoSection )) )
							{
								Dictionary<int, SlimlineCrossfadeSettings> regularToSettings = new Dictionary<int, SlimlineCrossfadeSettings>();
								if ( settings.Length == 1 )
								{
									if ( settings[ 0 ] != null )
									{
										regularToSettings.Add( 0, settings[ 0 ] );
									}
								}
								else
								{
									for (int regular = minReg; regular < settings.Length; ++regular)
									{
										if ( settings[ regular ] != null )
										{
											regularToSettings.Add( regular, settings[ regular ] );
										}
									}
									// One default entry is added for the first null slot. This
									// ensures that a full section with only one non-null regular
									// is not exported as a single entry, which
									// ConfigureFromSlimlineValueEventArgs would read back as a
									// value shared by all regulars. A full section in which every
									// slot is null produces one default entry rather than being
									// omitted.
									for ( int regular = minReg; regular < settings.Length; ++regular )
									{
										if ( settings[ regular ] == null )
										{
											regularToSettings.Add( regular, new SlimlineCrossfadeSettings() );
											break;
										}
									}
								}
								if ( regularToSettings.Count > 0 )
								{
									section.Add( autoSection, regularToSettings );
								}
							}
						}
					}
					if ( section.Count > 0 )
					{
						v.Add( regularity, section );
					}
				}
				return new SlimlineCrossfadeFilterValueEventArgs( v);
			}
		}

		/// <summary>
		/// Returns the largest per-element crossfade time across all sections, as reported by each
		/// settings object, or 0 when no settings exist. The result is cached in m_maxCrossfadeTime
		/// until a setter or configure method resets it.
		/// </summary>
		public int GetMaxCrossfadeTimeMilliseconds()
		{
			lock ( m_settingsLock )
			{
				if ( m_maxCrossfadeTime != null )
				{
					return (int) m_maxCrossfadeTime;
				}

				int max = 0;
				foreach ( AssignerRegularity regularity in s_indexToRegularity )
				{
					int minReg = AssignerRegularityHelper.Min(regularity);
					foreach ( AutoSection section in s_indexToAutoSection )
					{
						int regularityIndex = RegularityToIndex( regularity );
						int autoSectionIndex = AutoSectionToIndex( section );
						SlimlineCrossfadeSettings[] settings = m_settings[ regularityIndex ][ autoSectionIndex ];
						if ( settings != null )
						{
							if ( settings.Length == 1 )
							{
								if ( settings[ 0 ] != null )
								{
									int thisTime = settings[ 0 ].GetMaxCrossfadeTimeMilliseconds();
									if ( thisTime > max )
									{
										max = thisTime;
									}
								}
							}
							else
							{
								// In a full section, slots below Min are not considered, matching
								// how EnsureCompleteRegularitySection fills only from Min.
								for ( int regular = minReg; regular < settings.Length; ++regular )
								{
									if ( settings[ regular ] != null )
									{
										int thisTime = settings[ regular ].GetMaxCrossfadeTimeMilliseconds();
										if ( thisTime > max )
										{
											max = thisTime;
										}
									}
								}
							}
						}
					}
				}
				m_maxCrossfadeTime = max;

				return max;
			}
		}

		/// <summary>
		/// This is the millisecond maximum divided by 1000.0, so it comes from the same cached
		/// value.
		/// </summary>
		public double GetMaxCrossfadeTimeSeconds()
		{
			return GetMaxCrossfadeTimeMilliseconds()/1000.0;
		}

		/// <summary>
		/// Notifies listeners first, then drops every cached all-regulars entry. SetFilterToConform
		/// will then rebuild the common values from the changed settings on its next add.
		/// </summary>
		private void UpdateOnFilterChanged()
		{
			RaiseFilterChanged();

			lock ( m_settingsLock )
			{
				// if the filter has been altered, then any cached version of "all regulars shown" will be invalid
				if (!m_cachedSettingsArraysAllNull)
				{
					for ( int i = 0; i < NumFilterableRegularities; ++i )
					{
						m_settingsForAllRegulars[ i ] = null;
					}
					m_cachedSettingsArraysAllNull = true;
				}
			}
		}

		/// <summary>
		/// Within this class, it is raised only from HandleNetworkCommand, through
		/// UpdateOnFilterChanged. The public setters called directly do not raise it.
		/// </summary>
		public event EventHandler<CrossfadeFilterChangedEventArgs> FilterChanged;

		private void RaiseFilterChanged()
		{
			FilterChanged?.Invoke( this, new CrossfadeFilterChangedEventArgs() );
		}

		/// <summary>
		/// Applies each item's three timings with the public setters. A null RawRegular sets every
		/// regular. The event is raised and the cache cleared after every item, not once per
		/// command. If any item throws, the failure is traced and rethrown, and items applied
		/// before it stay applied.
		/// </summary>
		public void HandleNetworkCommand( SetCrossfadeFilterValueEventArgs args )
		{
			try
			{
				foreach ( ItemAndSettings itemAndSettings in args.ItemAndSettingsList )
				{
					SetStartTimeSeconds( itemAndSettings.Item.Regularity, itemAndSettings.Item.RawRegular, itemAndSettings.Item.Section, itemAndSettings.Settings.StartTime );
					SetDurationSeconds( itemAndSettings.Item.Regularity, itemAndSettings.Item.RawRegular, itemAndSettings.Item.Section, itemAndSettings.Settings.Duration );
					SetSwitchAtSeconds( itemAndSettings.Item.Regularity, itemAndSettings.Item.RawRegular, itemAndSettings.Item.Section, itemAndSettings.Settings.SwitchAt );
					UpdateOnFilterChanged();
				}
			}
			catch( Exception )
			{
				s_trace.TraceEvent( TraceEventType.Error, 0, "HandleNetworkCommand: failed to set crossfade filter." );
				throw;
			}
		}

		// a handy command to render in a human readable way the crossfade from any given state
		public void Show( AssignerRegularity showReg = AssignerRegularity.NotSet )
		{
			int maxRegularNameLength = s_regularityNames.Select( ( name ) => name.Length ).Max();
			int maxSectionNameLength = s_sectionNames.Select( ( name ) => name.Length ).Max();

			string[] paddedSections = s_sectionNames;
			{
				// pad section names with spaces. This trick ensures that in the final printout the third digit of the value
				// always appears in the same column, for ease of clarity.
				for ( int i = 0; i < paddedSections.Length; ++i )
				{
					paddedSections[ i ] = paddedSections[ i ].PadLeft( maxSectionNameLength );
				}
			}

			// The header indent must match the width of each row prefix. With all regularities, a
			// row starts with "{name} {S} ", which is the name plus 3 characters. With one
			// regularity, it starts with "{name} {reg,3} {S} ", which is the name plus 7
			// characters.
			int padTotal;
			if (showReg != AssignerRegularity.NotSet)
			{
				padTotal = 7;
				System.Console.WriteLine( "Rolled-up crossfade filter for regularity \"{0}\" S=Start D=Duration @=SwitchAt", showReg);
			}
			else
			{
				padTotal = 3;
				System.Console.WriteLine("Rolled-up crossfade filter S=Start D=Duration @=SwitchAt");
			}

			{
				// print the section headers over the top, line up the sections with the values beneath
				string regPadded = "";
				regPadded = regPadded.PadLeft(showReg == AssignerRegularity.NotSet ? maxRegularNameLength + padTotal : s_regularityNames[(int)showReg].Length + padTotal);
				// Section names are printed vertically, one character per header row. Because
				// PadLeft right-aligns the names, the shorter names begin with spaces and all of
				// them end on the same row.
				for ( int headerIdx = 0; headerIdx < maxSectionNameLength; ++headerIdx )
				{
					System.Console.Write("{0}", regPadded);
					for ( int section = 0; section < s_indexToAutoSection.Length; ++section )
					{
						System.Console.Write( "{0}   ", paddedSections[(int) IndexToAutosection( section )][headerIdx] );
						if ( section == s_indexToAutoSection.Length - 1 )
						{
							System.Console.WriteLine( "" );
						}
					}
				}
				System.Console.WriteLine("");
			}

			if (showReg == AssignerRegularity.NotSet)
			{
				// with no regularity specified, give a complete dump of all of the regularities and sections settings
				for ( int regular = 0; regular < s_regularityNames.Length; ++regular )
				{
					if ( AssignerRegularityHelper.AutomationFilterable( (AssignerRegularity) regular ) )
					{
						// Modes 0, 1 and 2 print the start, duration and switch-at rows, labelled
						// S, D and @. Only the first row of each group carries the regularity
						// name.
						for ( int mode = 0; mode < 3; ++mode )
						{
							if ( mode == 0 )
							{
								System.Console.Write( "{0} {1} ", s_regularityNames[ regular ].PadLeft( maxRegularNameLength ), mode == 1 ? "D" : (mode == 0 ? "S" : "@") );
							}
							else
							{
								System.Console.Write( "{0} {1} ", " ".PadLeft( maxRegularNameLength ), mode == 1 ? "D" : (mode == 0 ? "S" : "@") );
							}
							for ( int section = 0; section < s_indexToAutoSection.Length; ++section )
							{
								double seconds = 0.0;
								if ( m_settings[ RegularityToIndex((AssignerRegularity)regular )][section] != null )
								{
									if ( m_settings[ RegularityToIndex((AssignerRegularity)regular)][section].Length == 1 )
									{
										switch ( mode )
										{
											case 0:
												seconds = m_settings[ RegularityToIndex((AssignerRegularity)regular)][section] != null && m_settings[ RegularityToIndex((AssignerRegularity)regular)][section][0] != null ? m_settings[ RegularityToIndex((AssignerRegularity)regular)][section][0].StartTimeSeconds : 0.0;
												break;
											case 1:
												seconds = m_settings[ RegularityToIndex((AssignerRegularity)regular)][section] != null && m_settings[ RegularityToIndex((AssignerRegularity)regular)][section][0] != null ? m_settings[ RegularityToIndex((AssignerRegularity)regular)][section][0].DurationSeconds : 0.0;
												break;
											case 2:
												seconds = m_settings[ RegularityToIndex((AssignerRegularity)regular)][section] != null && m_settings[ RegularityToIndex((AssignerRegularity)regular)][section][0] != null ? m_settings[ RegularityToIndex((AssignerRegularity)regular)][section][0].SwitchAtSeconds : 0.0;
												break;
										}
									}
									else
									{
										// For a full section, the all-regularities dump shows the
										// largest value over its regulars from Min upward, rather
										// than one regular's value.
										for ( int reg = AssignerRegularityHelper.Min((AssignerRegularity)regular); reg < m_settings[ RegularityToIndex((AssignerRegularity)regular)][section].Length; ++reg )
										{
											double tempSeconds = 0.0;
											switch ( mode )
											{
												case 0:
													tempSeconds = m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ] != null && m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ][reg] != null ? m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ][ reg ].StartTimeSeconds : 0.0;
													break;
												case 1:
													tempSeconds = m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ] != null && m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ][ reg ] != null ? m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ][ reg ].DurationSeconds : 0.0;
													break;
												case 2:
													tempSeconds = m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ] != null && m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ][ reg ] != null ? m_settings[ RegularityToIndex( (AssignerRegularity) regular ) ][ section ][ reg ].SwitchAtSeconds : 0.0;
													break;
											}
											if ( tempSeconds > seconds )
											{
												seconds = tempSeconds;
											}
										}
									}
								}
								System.Console.Write("{0:0.0} ", seconds);
								if ( section == s_indexToAutoSection.Length - 1 )
								{
									System.Console.WriteLine( "" );
								}
							}
						}
					}
				}
			}
			else
			{
				// print the values for this particular regularity, which might have more than one value per section
				for ( int reg = AssignerRegularityHelper.Min( showReg ); reg <= ( AssignerRegularityHelper.Max(showReg) < int.MaxValue ? AssignerRegularityHelper.Max(showReg) : 0 ); ++reg )
				{
					for ( int mode = 0; mode < 3; ++mode )
					{
						if ( mode == 0 )
						{
							System.Console.Write("{0} {1,3} {2} ", s_regularityNames[(int) showReg], reg, mode == 1 ? "D" : ( mode == 0 ? "S" : "@" ) );
						}
						else
						{
							System.Console.Write("{0}     {1} ", " ".PadLeft(s_regularityNames[(int) showReg].Length), mode == 1 ? "D" : ( mode == 0 ? "S" : "@" ) );
						}
						for ( int section = 0; section < s_indexToAutoSection.Length; ++section )
						{
							// A one-element section is shown through slot 0 for every regular,
							// matching how the getters fall back.
							int regDisplayed = 0;
							if ( m_settings[ RegularityToIndex( showReg ) ][ section ] != null && m_settings[ RegularityToIndex( showReg ) ][ section ].Length > 1 )
							{
								regDisplayed = reg;
							}
							switch ( mode )
							{
								case 0:
									System.Console.Write("{0:0.0} ", m_settings[ RegularityToIndex( showReg ) ][section] != null && m_settings[ RegularityToIndex( showReg ) ][section][regDisplayed] != null ? m_settings[ RegularityToIndex( showReg ) ][ section ][ regDisplayed ].StartTimeSeconds : 0.0);
									break;
								case 1:
									System.Console.Write("{0:0.0} ", m_settings[ RegularityToIndex( showReg ) ][section] != null && m_settings[ RegularityToIndex( showReg ) ][section][regDisplayed] != null ? m_settings[ RegularityToIndex( showReg ) ][ section ][ regDisplayed ].DurationSeconds : 0.0);
									break;
								case 2:
									System.Console.Write("{0:0.0} ", m_settings[ RegularityToIndex( showReg ) ][section] != null && m_settings[ RegularityToIndex( showReg ) ][section][regDisplayed] != null ? m_settings[ RegularityToIndex( showReg ) ][ section ][ regDisplayed ].SwitchAtSeconds : 0.0);
									break;
							}
							if ( section == s_indexToAutoSection.Length - 1 )
							{
								System.Console.WriteLine( "" );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Converts the arrays into the slimline holder just before the serializer reads the
		/// members.
		/// </summary>
		[OnSerializing]
		private void OnSerialising( StreamingContext context )
		{
			m_valueEventArgsForSerialising = null;
			m_slimlineValueEventArgsForSerialising = GetSlimlineValueEventArgs();
		}

		/// <summary>
		/// Releases the temporary holder once writing is done, so it does not keep references to
		/// the settings.
		/// </summary>
		[OnSerialized]
		private void OnSerialised( StreamingContext context )
		{
			m_valueEventArgsForSerialising = null;
			m_slimlineValueEventArgsForSerialising = null;
		}

		/// <summary>
		/// A serializer that creates the object without running the constructor leaves field
		/// initialisers unrun. The lock and the storage are therefore created here before any
		/// member is read.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing( StreamingContext context )
		{
			m_valueEventArgsForSerialising = null;
			m_slimlineValueEventArgsForSerialising = null;
			m_settingsLock = new object();
			AllocateStorageAndInitialise();
		}

		/// <summary>
		/// Applies the full form if the stream carried it, otherwise the slimline form. It traces
		/// an error when neither is present, and the filter then keeps the empty storage made in
		/// OnDeserializing. Both holders are cleared afterwards.
		/// </summary>
		[OnDeserialized]
		private void OnDeseriaised( StreamingContext context )
		{
			if ( m_valueEventArgsForSerialising != null )
			{
				ConfigureFromValueEventArgs( m_valueEventArgsForSerialising );
			}
			else if ( m_slimlineValueEventArgsForSerialising != null )
			{
				ConfigureFromSlimlineValueEventArgs( m_slimlineValueEventArgsForSerialising );
			}
			else
			{
				s_trace.TraceEvent( TraceEventType.Error, 0, "No data to configure crossfade filter!" );
			}
			m_valueEventArgsForSerialising = null;
			m_slimlineValueEventArgsForSerialising = null;
		}

		/// <summary>
		/// Reshapes every non-hidden section of one regularity when the path for one regular is
		/// added to or removed from the viewer's displayed set. It returns true if any section
		/// changed. On add, a section shared by all displayed regulars becomes a one-element array
		/// of that shared value, so the new regular inherits it. Otherwise only the new regular's
		/// slot is reset to defaults. On remove, that regular's non-default slot is cleared.
		/// </summary>
		public bool SetFilterToConform( RegularAndRegularity pathRegularityRegular, String cueId, bool addPath )
		{
			bool changed = false;
			AssignerRegularity regularity = pathRegularityRegular.Regularity;
			int regular = pathRegularityRegular.Regular;

			int regularityIndex = RegularityToIndex( regularity );
			if ( regularityIndex < 0 || regularityIndex >= NumFilterableRegularities )
			{
				s_trace.TraceEvent( TraceEventType.Error, String.Format( "SetFilterToConform given invalid regularity {0}", regularity) );
				return false;
			}

			// number of currently visible regulars
			bool wasPathVisibleBeforeAdd = ( addPath == PathNumMapViewer.TheViewer.PathDisplayed( regularity, regular )) ;
			int numberOfVisibleRegulars = PathNumMapViewer.TheViewer.GetVisibleRegulars( regularity ).Count;
			if (!wasPathVisibleBeforeAdd)
			{
				// expected result
				numberOfVisibleRegulars = addPath ? numberOfVisibleRegulars + 1 : numberOfVisibleRegulars - 1;
			}
			if ( s_trace.Switch.ShouldTrace( TraceEventType.Verbose ) )
			{
				s_trace.TraceEvent( TraceEventType.Verbose, 0, String.Format( "SetFilterToConform for Cue {0} - regularity {1} regular {2}", cueId, regularity, regular ) );
			}
			lock ( m_settingsLock )
			{
				SlimlineCrossfadeSettings[][] settingsForRegularity = m_settings[ regularityIndex ];
				if ( settingsForRegularity == null )
				{
					s_trace.TraceEvent( TraceEventType.Error, 0, String.Format( "SetFilterToConform: No filter found for regularity: {0}", regularity ) );
					return false;
				}

				// we update the settings used to check if we can collapse to a global, as the value AFTER
				// the next add/remove operation will be the resultant filter state
				if ( !addPath )
				{
					m_settingsForAllRegulars[RegularityToIndex( regularity )] = null;
				}
				else if ( numberOfVisibleRegulars <= 1 )
				{
					// crosspoints for single (Data-Recordable and HD-Mic follow rules for single regular regularity)
					m_settingsForAllRegulars[ RegularityToIndex( regularity ) ] = null;
				}
				else
				{
					// The common values are computed only when no cache entry exists. Later adds
					// reuse them until a removal, a single-regular add or UpdateOnFilterChanged
					// clears the entry.
					if ( m_settingsForAllRegulars[RegularityToIndex( regularity )] == null )
					{
						SlimlineCrossfadeSettings[] settingsForAllRegulars = new SlimlineCrossfadeSettings[NumFilterableAutosections];
						m_settingsForAllRegulars[RegularityToIndex( regularity )] = settingsForAllRegulars;

						m_cachedSettingsArraysAllNull = false;

						s_trace.TraceEvent( TraceEventType.Verbose, "SetFilterToConform checking all regulars for {0}", regularity );

						int loopStart = RegularLoopStart( pathRegularityRegular.Regularity );
						int loopEnd = RegularLoopEnd( pathRegularityRegular.Regularity );
						foreach ( AutoSection curSection in s_indexToAutoSection )
						{
							if (!HiddenSections.Contains(curSection))
							{
								int curSectionIndex = AutoSectionToIndex( curSection );
								SlimlineCrossfadeSettings newSettings = null;
								// A null section or a one-element section already has one value
								// for all regulars. A null value is recorded as the shared default
								// instance.
								if ( settingsForRegularity[curSectionIndex] == null )
								{
									newSettings = s_defaultCrossfadeSettings;
								}
								else if ( settingsForRegularity[ curSectionIndex ].Length == 1 )
								{
									newSettings = settingsForRegularity[ curSectionIndex ][ 0 ] ?? s_defaultCrossfadeSettings;
								}
								else
								{
									// For a full section, the first displayed regular's value
									// becomes the candidate. Any other displayed regular that
									// differs, with null counting as equal to defaults, makes the
									// result null, meaning no common value. If no other regular is
									// displayed, the result also stays null.
									SlimlineCrossfadeSettings firstValue = null;
									bool first = false;

									for ( int curReg = loopStart; curReg <= loopEnd; ++curReg )
									{
										if ( curReg != pathRegularityRegular.Regular )
										{   // value for path may be set after this check, so we see what it would be after it's added
											if ( PathNumMapViewer.TheViewer.PathDisplayed( pathRegularityRegular.Regularity, curReg ) )
											{
												if ( !first )
												{
													first = true;
													firstValue = settingsForRegularity[ curSectionIndex ][ curReg ];
													newSettings = firstValue ?? s_defaultCrossfadeSettings;
												}
												else
												{
													if ( !FilterValuesMatch( settingsForRegularity[ curSectionIndex ][ curReg ], firstValue ) )
													{
														newSettings = null;
														break;
													}
												}
											}
										}
									}
								}
								settingsForAllRegulars[curSectionIndex] = newSettings;
							}
						}
					}
				}

				if ( s_trace.Switch.ShouldTrace( TraceEventType.Verbose ) )
				{
					s_trace.TraceEvent( TraceEventType.Verbose, "SetFilterToConform addPath {0} num visible regulars {1}.", addPath, numberOfVisibleRegulars);

					SlimlineCrossfadeSettings[] settingsForAllRegulars = m_settingsForAllRegulars[RegularityToIndex( regularity )];
					if (settingsForAllRegulars == null)
					{
						s_trace.TraceEvent( TraceEventType.Verbose, "no cached all-regulars state" );
					}
					else
					{
						s_trace.TraceEvent( TraceEventType.Verbose, "sections all matching and non-default: {0}", Enumerable.Range( 0, NumFilterableAutosections ).Where( curSectionIndex => settingsForAllRegulars[curSectionIndex]?.ContainsDefaultValues == false ).AsString() );
					}
				}

				foreach ( AutoSection curSection in s_indexToAutoSection )
				{
					if ( !HiddenSections.Contains(curSection) )
					{
						int curSectionIndex = AutoSectionToIndex(curSection);

						if ( !addPath )
						{
							// Only full sections store per-regular values. A null or one-element
							// section is left alone on removal.
							if ( settingsForRegularity[curSectionIndex]?.Length > 1 )
							{
								if ( settingsForRegularity[curSectionIndex][regular]?.ContainsDefaultValues == false )
								{
									settingsForRegularity[curSectionIndex][regular] = null;
									changed = true;

									// Clearing one slot may make every remaining regular equal, so
									// the section may collapse back to compact form.
									CheckCollapseRegularitySection( pathRegularityRegular.Regularity, curSection );
								}
							}
						}
						else
						{
							SlimlineCrossfadeSettings newValue;
							bool newValueValid = false;
							// A command that leaves one visible regular resets the whole section
							// to defaults.
							if ( numberOfVisibleRegulars == 1 )
							{
								// single regularity for this command
								newValue = null;
								newValueValid = true;
							}
							else
							{
								// A missing cache entry, or a section with no common value, gives
								// null here. In that case only the added regular's slot is
								// changed, in the else branch below.
								SlimlineCrossfadeSettings commonValue = m_settingsForAllRegulars[RegularityToIndex( regularity )]?[curSectionIndex];
								if ( commonValue != null )
								{
									// The common value is cloned so the section gets its own
									// object rather than the one held by the cache. A default
									// common value becomes null, which clears the section.
									newValue = commonValue.ContainsDefaultValues ? null : (SlimlineCrossfadeSettings) commonValue?.Clone();
									newValueValid = true;
								}
								else
								{
									// common value can't be established
									newValue = null;
								}
							}

							if ( newValueValid )
							{
								// single regularity for this command
								if (newValue == null)
								{
									if (settingsForRegularity[curSectionIndex] != null)
									{
										settingsForRegularity[curSectionIndex] = null;
										changed = true;
									}
								}
								else
								{
									// The section is rewritten only if it is not already a
									// one-element array holding an equal value, so changed stays
									// false when nothing would differ.
									if ( settingsForRegularity[ curSectionIndex ]?.Length != 1 || !FilterValuesMatch(settingsForRegularity[ curSectionIndex ][ 0 ], newValue ) )
									{
										EnsureSingleRegularitySection( regularity, curSection );
										settingsForRegularity[ curSectionIndex ][ 0 ] = newValue;
										changed = true;
									}
								}
							}
							else
							{
								// The section is expanded to full form so the new regular's slot
								// can be written. Its slot is set to null, meaning defaults,
								// unless it already holds null or defaults.
								EnsureCompleteRegularitySection( pathRegularityRegular.Regularity, curSection );

								if ( !FilterValuesMatch(settingsForRegularity[curSectionIndex][regular], newValue ) )
								{
									settingsForRegularity[curSectionIndex][regular] = newValue;
									changed = true;
								}
							}
						}
					}
				}
			}

			// Callers learn whether any section was modified. This method does not reset the
			// cached maximum or raise FilterChanged.
			return changed;
		}
	}
}
