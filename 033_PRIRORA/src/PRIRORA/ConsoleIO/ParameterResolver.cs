/*
 * Connects the local host and the console layer in several small pieces. ReferenceResolver builds
 * a lookup of sub-hosts by ID once, at construction. When an ID is missing, it creates a new
 * SubHost whose title comes from a registered labeller, or from the ID's default title. PathHelper
 * copies the console sample rate into the local host when it is created and again on every change
 * event. ConnectionCollection defines a "PARAMControl" command whose handler filters the DSP
 * destination parameter control registry by text and prints the controllers and monitors it finds.
 * DeploymentResolver and ConditionOptions are immutable pairs compared field by field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;


namespace PRIRORA.ConsoleIO
{
	/// <summary>
	/// ネットワークに存在する情報から,HostObject,SubHostObjectを再構築する。
	/// テーブルはbuildMapOfConsoleSubHostsToIdsメソッドで作る。
	/// SubHostIDからチャンネル数やLayers、名前に関する情報を取得する部分はこちらで行う
	/// </summary>
	internal sealed class ReferenceResolver : DisposableObject
	{
		private Host host;
		/// <summary>
		/// Filled once in the constructor and never refreshed, so lookups see only the sub-hosts
		/// the host had at that moment.
		/// </summary>
		private Dictionary<SubHostID, SubHost> mapSubhost;

		public ReferenceResolver(Host lockObject)
		{
			host = lockObject;
			mapSubhost = host.BuildMapOfConsoleSubHostsToIds();
		}

		public SubHost UpdateDockingPaneAndFindStore(SubHostID queryHeader)
		{
			// A SubHost built by the fallback is not stored in the map, so each call for the same
			// unknown ID returns a new, separate object.
			return DisposeDiskAndFindStore(queryHeader) ?? PublishMenuItemAndFindStore(queryHeader);
		}

		private SubHost DisposeDiskAndFindStore(SubHostID queryHeader)
		{
			// A missing ID has to give null here, or the ?? fallback in
			// UpdateDockingPaneAndFindStore never runs.
			return mapSubhost.TryGetValueOrDefault(queryHeader);
		}

		private SubHost PublishMenuItemAndFindStore(SubHostID queryHeader)
		{
			var subHostNameFilter = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(queryHeader);
			// An ID with no registered labeller falls back to the title the ID itself provides.
			var title = subHostNameFilter != null ? subHostNameFilter.Title : queryHeader.GetDefaultTitle();

			var diskEvent = new SubHost(host, (ushort)queryHeader, title)
			{
				Layers = queryHeader.GetLayers(),
			};

			return diskEvent;
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// References are dropped only on an explicit managed dispose, and base.Dispose
				// sits in finally so it runs on every path.
				if (canDisposeManagedResources)
				{
					host = null;
					mapSubhost = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}

		}		
	}

	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class PathHelper : ServerBootstrapComponent
	{
		private readonly Host host;

		private PathHelper()
		{
			host = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;

			// The handler is attached before the first read, so a rate change between the two
			// steps still reaches the host.
			ConsoleSampleRateStatus.Instance.SampleRateChanged += InsertAssembly;
			SearchQueue();

		}

		private void SearchQueue()
		{
			// When no sample rate is known (null), the host gets the default value of the rate's
			// type instead of keeping its old rate.
			host.AudioSampleRate = ConsoleSampleRateStatus.Instance.SampleRate.GetValueOrDefault();
		}

		private void InsertAssembly(object sender, SampleRateEventArgs e)
		{
			SearchQueue();
		}
	}

	/// <summary>
	/// エンジンからGetMidiControllerする処理はここで行ってる
	/// </summary>
	internal sealed class ConditionScope : IHasMidiControllers
	{
		public ConditionScope()
		{
		}

		/// <summary>
		/// This is an explicit interface implementation, so it can only be called through
		/// IHasMidiControllers. It passes the index unchanged to the audio engine singleton.
		/// </summary>
		MidiController IHasMidiControllers.GetMidiController(int regular)
		{
			return AudioEngineLib.AudioEngine.Instance.GetMidiController(regular);
		}
	}

	/// <summary>
	/// コマンドラインインタプリタからコンソールIOに追加するコマンドの記述と呼び出しの仕組みです
	/// </summary>
	internal sealed class ConnectionCollection
	{
		private CmdBase queryHeader;

		internal ConnectionCollection()
		{
			Cmd = new Cmd("PARAMControl", "Display parameter controllers/monitors associated with routing points.", FindStore,
				new MandatoryArgument("routePoint", "Routing source or destination name (e.g. 'Input A')."),
				new OptionalArgument("regularity", "Regularity of the parent of the route point."),
				new OptionalArgument("regular", "Regular of the parent of the route point (must be supplied if regularity was)."),
				new SwitchArgument('v', "verbose", "Display verbose output (ignored if -s is specified)."),
				new SwitchValueArgument('s', "slaveIndex", "Index of a formatted slave."));
		}

		public CmdBase Cmd
		{
			get
			{
				return queryHeader;
			}
			private set
			{
				queryHeader = value;
			}
		}

		private void FindStore(UserArgumentValues queryHeader)
		{
			try
			{
				string emitter;
				queryHeader.GetValueForArgument("routePoint", out emitter);
				// Each registry key is turned into a string and kept if it contains the route
				// point text. The match is a case-sensitive substring test, so "Input A" also
				// matches longer names that contain it. The query is deferred, so the later
				// filters chain onto it and nothing runs until ToArray.
				var currentSubscriptions = DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Records
					.Select(key => new DeploymentResolver<string, IProvidesParameterControl>(key.Key.ToString(), key.Value))
					.Where(x => x.DestString.Contains(emitter));
				AssignerRegularity regularity;
				// The regularity argument is parsed as an enum, and its name must also appear
				// somewhere in the destination string.
				if (queryHeader.GetEnumValueForArgument("regularity", out regularity))
				{
					string nameToDisplay = regularity.ToString();
					currentSubscriptions = currentSubscriptions.Where(x => x.DestString.Contains(nameToDisplay));
				}
				int regular;
				if (queryHeader.GetInt32ValueForArgument("regular", out regular))
				{
					// A trailing space is added so the number must end at a word boundary. For
					// regular 3 the text is "3 " with length 2.
					var regularString = $"{regular} ";
					var regularStringLength = regularString.Length;
					Func<string, string> suffixGetter =
						str =>
						{
							const char delimter = ' ';
							// Only the characters right after the first space are tested. For
							// "Input 3 A", the space is at index 5 and Substring(6, 2) is "3 ", a
							// match. For "Input 13 A" the same slice is "13", so it is excluded.
							int indexOfDelimiter = str.IndexOf(delimter);
							if (indexOfDelimiter == -1)
								return string.Empty;
							// Leaves too little text for the slice, so a number at the very end of
							// the string never matches. For "Input 3", the length 7 is not greater
							// than 5 + 2.
							if (str.Length <= indexOfDelimiter + regularStringLength)
								return string.Empty;
							return str.Substring(indexOfDelimiter + 1, regularStringLength);
						};

					currentSubscriptions = currentSubscriptions.Where(x => suffixGetter(x.DestString).Contains(regularString));
				}

				// Runs the deferred query a single time, so the count and the loops below all use
				// the same results.
				var finalResults = currentSubscriptions.ToArray();
				if (finalResults.Length == 0)
				{
					Console.WriteLine("Found no records.");
				}
				else
				{
					Console.WriteLine("Found {0} record(s):\n", finalResults.Length);
					// Shared by both output modes. It prints each mapping key with its parameter,
					// or "no parameter" when none is set.
					Action<IMapsToParameter> mapPrinter =
						map =>
						{
							Parameter mapParameter = map.Parameter;
							string parameterString = mapParameter == null ? "no parameter" : mapParameter.ToString();
							Console.WriteLine("\t{0} [{1}]", map.MappingKey, parameterString);
						};
					int slaveIndex;
					// When a slave index is given, only that slave is shown and the verbose switch
					// is ignored. A null result from the provider means that slave does not exist
					// for the record, so the record is skipped.
					if (queryHeader.GetInt32ValueForArgument("slaveIndex", out slaveIndex))
					{
						foreach (var record in finalResults)
						{
							Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);
							var controllersAndMonitors = record.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);
							if (controllersAndMonitors == null)
							{
								Console.WriteLine(" No slave {0} for {1}", slaveIndex, record.DestString);
								continue;
							}
							Console.WriteLine(" Slave {0}:", slaveIndex);
							foreach (var map in controllersAndMonitors)
							{
								mapPrinter.Invoke(map);
							}
						}
					}
					else
					{
						// With no slave index, every slave key is listed, and its maps are printed
						// only when verbose is present.
						var showMaps = queryHeader.ArgumentIsPresent("verbose");
						foreach (var record in finalResults)
						{
							Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);
							foreach (var pair in record.ParameterControlProvider.AllControllersAndMonitors)
							{
								Console.WriteLine(" Slave {0}:", pair.Key);
								if (showMaps)
								{
									foreach (var map in pair.Value)
									{
										mapPrinter.Invoke(map);
									}
								}
							}
						}
					}
				}
				Console.WriteLine();
			}
			catch (Exception ex)
			{
				// Any exception, from reading arguments, the registry or printing, is reported as
				// its message only and does not escape the command.
				Console.WriteLine("Encountered an error querying parameter control: " + ex.Message);
			}
		}
	}

	// Represents an observation of a dsp destination and its associated parameter control.
	internal sealed class DeploymentResolver<T0, T1>
	{
		/// <summary>
		/// Holds the destination's key string and its parameter control provider, as FindStore
		/// builds them.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 queryHeader;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 currentKeywords;

		[DebuggerHidden]
		public DeploymentResolver(T0 queryHeader, T1 currentKeywords)
		{
			this.queryHeader = queryHeader;
			this.currentKeywords = currentKeywords;
		}

		public T0 DestString
		{
			get
			{
				return queryHeader;
			}
		}

		public T1 ParameterControlProvider
		{
			get
			{
				return currentKeywords;
			}
		}

		[DebuggerHidden]
		public override Boolean Equals(Object value)
		{
			// Equal only to another instance of the same closed generic type whose two fields both
			// match under the default equality comparers.
			DeploymentResolver<T0, T1> e = value as DeploymentResolver<T0, T1>;
			return e != null
				&& EqualityComparer<T0>.Default.Equals(queryHeader, e.queryHeader)
				&& EqualityComparer<T1>.Default.Equals(currentKeywords, e.currentKeywords);
		}

		[DebuggerHidden]
		public override Int32 GetHashCode()
		{
			// Combines a fixed seed with both field hashes by multiply-and-add in unchecked
			// arithmetic, so overflow wraps instead of throwing. Equal pairs therefore hash alike.
			return unchecked((unchecked(-746894062 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(currentKeywords));
		}

		[DebuggerHidden]
		public override String ToString()
		{
			// String.Format prints a null argument as empty text, so a null field appears blank.
			return String.Format(null, "{{ DestString = {0}, ParameterControlProvider = {1} }}", new Object[] { queryHeader != null ? queryHeader.ToString() : null, currentKeywords != null ? currentKeywords.ToString() : null });
		}
	}

	/// <summary>
	/// Follows the same immutable-pair pattern as DeploymentResolver, with its own hash seed, and
	/// exposes the values as component and formatLabel.
	/// </summary>
	internal sealed class ConditionOptions<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 queryHeader;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 currentKeywords;

		[DebuggerHidden]
		public ConditionOptions(T0 queryHeader, T1 currentKeywords)
		{
			this.queryHeader = queryHeader;
			this.currentKeywords = currentKeywords;
		}

		public T0 component
		{
			get
			{
				return queryHeader;
			}
		}

		public T1 formatLabel
		{
			get
			{
				return currentKeywords;
			}
		}

		[DebuggerHidden]
		public override Boolean Equals(Object value)
		{
			ConditionOptions<T0, T1> e = value as ConditionOptions<T0, T1>;
			return e != null
				&& EqualityComparer<T0>.Default.Equals(queryHeader, e.queryHeader)
				&& EqualityComparer<T1>.Default.Equals(currentKeywords, e.currentKeywords);
		}

		[DebuggerHidden]
		public override Int32 GetHashCode()
		{
			return unchecked((unchecked(-1311562358 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(currentKeywords));
		}

		[DebuggerHidden]
		public override String ToString()
		{
			return String.Format(null, "{{ component = {0}, formatLabel = {1} }}", new Object[] { queryHeader != null ? queryHeader.ToString() : null, currentKeywords != null ? currentKeywords.ToString() : null });
		}
	}

	// Used to abstract Console cards.
	internal interface FunctionInvoker
	{
		SubHostID SubHostId { get; }
		int SlotIndex { get; }
		string SlotName { get; }
	}
}
