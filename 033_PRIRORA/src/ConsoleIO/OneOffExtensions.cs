/*
 * Console-side helpers for audio hosting and for a diagnostic command. Two immutable generic pair
 * types give value equality. A bootstrap component copies the console sample rate onto the local
 * host at start-up and again on every change event. A sub-host resolver tries a prebuilt map first
 * and otherwise builds a labelled sub-host. The PARAMControl command pairs each DSP registry key's
 * text with its parameter-control provider, narrows the pairs with substring filters taken from
 * its arguments, and prints either one slave's mappings or every slave's.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.AudioEngineLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.TalbeVik.IO;
using CmdBase = PRIRORA.CmdInterp.CmdBase;
using UserArgumentValues = PRIRORA.CmdInterp.UserArgumentValues;

namespace ConsoleIO
{
	#region Helper Types
	/// <summary>
	/// Immutable pair with value equality: two instances are equal when both items match under
	/// their types' default comparers, so instances with the same contents act as the same key in
	/// hashed collections.
	/// </summary>
	internal sealed class EditorDictionary<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 parentUri;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 cancelAvailable;
		[DebuggerHidden]
		public EditorDictionary(T0 parentUri, T1 cancelAvailable)
		{
			this.parentUri = parentUri;
			this.cancelAvailable = cancelAvailable;
		}

		public T0 DestString
		{
			[DebuggerHidden]
			get { return parentUri; }
		}

		public T1 ParameterControlProvider
		{
			[DebuggerHidden]
			get { return cancelAvailable; }
		}


		[DebuggerHidden]
		public override bool Equals(object value)
		{
			var anonymousType = value as EditorDictionary<T0, T1>;
			return anonymousType != null && EqualityComparer<T0>.Default.Equals(parentUri, anonymousType.parentUri) && EqualityComparer<T1>.Default.Equals(cancelAvailable, anonymousType.cancelAvailable);
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			// The product of the two literals is a constant that overflows int, which the compiler
			// rejects outside an unchecked context; the running value is then multiplied and the
			// second item's hash is added.
			return (unchecked(-746894062 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(parentUri))) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(cancelAvailable);
		}

		[DebuggerHidden]
		public override string ToString()
		{
			// Doubled braces print literal braces, and the null provider makes the placeholders
			// format with the current culture.
			return string.Format(null, "{{ DestString = {0}, ParameterControlProvider = {1} }}", parentUri, cancelAvailable);
		}
	}

	/// <summary>
	/// Same shape and equality rules as EditorDictionary, with its own hash seed and property
	/// names.
	/// </summary>
	internal sealed class IconProvider<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 parentUri;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 cancelAvailable;
		[DebuggerHidden]
		public IconProvider(T0 parentUri, T1 cancelAvailable)
		{
			this.parentUri = parentUri;
			this.cancelAvailable = cancelAvailable;
		}

		public T0 component
		{
			[DebuggerHidden]
			get { return parentUri; }
		}

		public T1 formatLabel
		{
			[DebuggerHidden]
			get { return cancelAvailable; }
		}


		[DebuggerHidden]
		public override bool Equals(object value)
		{
			var anonymousType = value as IconProvider<T0, T1>;
			return anonymousType != null && EqualityComparer<T0>.Default.Equals(parentUri, anonymousType.parentUri) && EqualityComparer<T1>.Default.Equals(cancelAvailable, anonymousType.cancelAvailable);
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			return (unchecked(-1311562358 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(parentUri))) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(cancelAvailable);
		}

		[DebuggerHidden]
		public override string ToString()
		{
			return string.Format(null, "{{ component = {0}, formatLabel = {1} }}", parentUri, cancelAvailable);
		}
	}
	#endregion

	/// <summary>
	/// Keeps the local host's audio sample rate in line with the console sample rate.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class RegistrySettings : ServerBootstrapComponent
	{
		#region Member Variables
		/// <summary>
		/// The local host is read once in the constructor, and every later sample-rate update is
		/// written to that same instance.
		/// </summary>
		private readonly Host nameIDAndcancelAvailable;
		#endregion

		#region Constructor
		private RegistrySettings()
		{
			nameIDAndcancelAvailable = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;

			// The handler is attached before the first copy, so a change raised after the initial
			// sync is still applied.
			ConsoleSampleRateStatus.Instance.SampleRateChanged += CleanPackage;
			CloneDeployment();
		}
		#endregion

		#region Methods
		private void CloneDeployment()
		{
			// When the console reports no sample rate (null), default(SampleRate) is written
			// instead of leaving the host's previous value.
			nameIDAndcancelAvailable.AudioSampleRate = ConsoleSampleRateStatus.Instance.SampleRate ?? default(SampleRate);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Sender and event data are ignored; the current rate is re-read from the status
		/// singleton, so the host always gets the latest value.
		/// </summary>
		private void CleanPackage(object parentUri, SampleRateEventArgs cancelAvailable)
		{
			CloneDeployment();
		}
		#endregion
	}

	/// <summary>
	/// Resolves sub-host IDs to SubHost objects. The console map is built once in the constructor,
	/// and fallback objects are not added to it, so two lookups of an unmapped ID return two
	/// separate instances.
	/// </summary>
	internal sealed class AddinManager : DisposableObject
	{
		#region Member Variables
		private Host valuesInstance;
		private Dictionary<SubHostID, SubHost> parentMessage;
		#endregion

		#region Constructors
		public AddinManager(Host parentUri)
		{
			valuesInstance = parentUri;

			parentMessage = valuesInstance.BuildMapOfConsoleSubHostsToIds();
		}
		#endregion

		#region Methods
		public SubHost ReduceClientAndReplaceBuilder(SubHostID parentUri)
		{
			// The map lookup is tried first; a new sub-host is built only when the map has no
			// entry for the ID.
			return SaveDomainAndReplaceBuilder(parentUri) ?? ReplaceMethodAndReplaceBuilder(parentUri);
		}

		private SubHost SaveDomainAndReplaceBuilder(SubHostID parentUri)
		{
			return parentMessage.TryGetValueOrDefault(parentUri, null);
		}

		private SubHost ReplaceMethodAndReplaceBuilder(SubHostID parentUri)
		{
			var compareDefinition = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(parentUri);
			// A registered labeller's title wins; otherwise the ID's default title is used.
			var itemImage = compareDefinition != null ? compareDefinition.Title : parentUri.GetDefaultTitle();
			var plainListMethod = new SubHost(valuesInstance, (ushort)parentUri, itemImage);
			plainListMethod.Layers = parentUri.GetLayers();

			return plainListMethod;
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Once disposed, both fields are null, so a later lookup fails with a
		/// NullReferenceException; the finally block lets base disposal run even if the cleanup
		/// throws.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					valuesInstance = null;
					parentMessage = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
		#endregion
	}

	/// <summary>
	/// Adapter that forwards MIDI controller requests to the audio engine singleton; the method is
	/// an explicit interface implementation, so callers reach it only through IHasMidiControllers.
	/// </summary>
	internal sealed class ViewTable : IHasMidiControllers
	{
		#region Constructors
		public ViewTable()
		{
		}
		#endregion

		#region Methods
		MidiController IHasMidiControllers.GetMidiController(int parentUri)
		{
			return AudioEngine.Instance.GetMidiController(parentUri);
		}
		#endregion
	}

	internal sealed class FileLayout
	{
		#region Nested Class - NetworkToken
		/// <summary>
		/// Holds the route-point text for a where-filter; string.Contains is an ordinal,
		/// case-sensitive substring test.
		/// </summary>
		private sealed class NetworkToken
		{
			public string parentUri;

			internal bool ReplaceBuilder(EditorDictionary<string, IProvidesParameterControl> parentUri)
			{
				return parentUri.DestString.Contains(this.parentUri);
			}
		}
		#endregion

		#region Nested Class - MenuTable
		private sealed class MenuTable
		{
			public string parentUri;

			internal bool ReplaceBuilder(EditorDictionary<string, IProvidesParameterControl> parentUri)
			{
				return parentUri.DestString.Contains(this.parentUri);
			}
		}
		#endregion

		#region Nested Class - TemplateDictionary
		private sealed class TemplateDictionary
		{
			public int parentUri;
			public Func<string, string> cancelAvailable;
			public string containerDisposed;

			/// <summary>
			/// Returns the field's number of characters that follow the first space, or empty when
			/// there is no space or too few characters. With field 3 and "Input 12 A", the space is
			/// at 5 and the length 10 exceeds 8, giving "12 ". "Input 12" has length 8, not above
			/// 8, so it gives empty and never matches.
			/// </summary>
			internal string UncheckStream(string parentUri)
			{
				var num = parentUri.IndexOf(' ');
				if (num == -1)
					return string.Empty;
				if (parentUri.Length <= num + this.parentUri)
					return string.Empty;
				return parentUri.Substring(num + 1, this.parentUri);
			}

			internal bool LoadMenu(EditorDictionary<string, IProvidesParameterControl> parentUri)
			{
				// A name matches when its extracted segment contains the regular number followed
				// by a space.
				return cancelAvailable.Invoke(parentUri.DestString).Contains(containerDisposed);
			}
		}
		#endregion

		#region Member Variables
		private CmdBase parentUri;
		#endregion

		#region Constructors
		internal FileLayout()
		{
			// Registers the command name, help text, handler and argument definitions; the handler
			// runs with the parsed user values.
			Cmd = new PRIRORA.CmdInterp.Cmd("PARAMControl", "Display parameter controllers/monitors associated with routing points.", ReplaceBuilder, new PRIRORA.CmdInterp.Argument[] { new PRIRORA.CmdInterp.MandatoryArgument("routePoint", "Routing source or destination name (e.g. 'Input A')."), new PRIRORA.CmdInterp.OptionalArgument("regularity", "Regularity of the parent of the route point."), new PRIRORA.CmdInterp.OptionalArgument("regular", "Regular of the parent of the route point (must be supplied if regularity was)."), new PRIRORA.CmdInterp.SwitchArgument('v', "verbose", "Display verbose output (ignored if -s is specified)."), new PRIRORA.CmdInterp.SwitchValueArgument('s', "slaveIndex", "Index of a formatted slave.") });
		}
		#endregion

		#region Properties
		public CmdBase Cmd
		{
			get
			{
				return parentUri;
			}
			private set
			{
				parentUri = value;
			}
		}
		#endregion

		#region Methods

		private void ReplaceBuilder(UserArgumentValues parentUri)
		{
			try
			{
				var networkToken = new NetworkToken();
				parentUri.GetValueForArgument("routePoint", out networkToken.parentUri);
				// The query is lazy: the registry is not read and no filter runs until ToArray
				// below, so every optional filter added before that still applies.
				var seq1 = DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Records.Select(cancelAvailable => new EditorDictionary<string, IProvidesParameterControl>(cancelAvailable.Key.ToString(), cancelAvailable.Value)).Where(networkToken.ReplaceBuilder);
				AssignerRegularity regularity;
				int regular;
				if (parentUri.GetEnumValueForArgument("regularity", out regularity))
				{
					var menuTable = new MenuTable();
					// Matching is by the enum member's name appearing anywhere in the destination
					// text.
					menuTable.parentUri = regularity.ToString();
					seq1 = seq1.Where(menuTable.ReplaceBuilder);
				}
				if (parentUri.GetInt32ValueForArgument("regular", out regular))
				{
					var templateDictionary = new TemplateDictionary();
					// For regular 12 the pattern is "12 ", and its length (3) sets how many
					// characters the extractor takes after the first space.
					templateDictionary.containerDisposed = string.Format("{0} ", regular);
					templateDictionary.parentUri = templateDictionary.containerDisposed.Length;
					templateDictionary.cancelAvailable = templateDictionary.UncheckStream;
					seq1 = seq1.Where(templateDictionary.LoadMenu);
				}
				// Enumerating here runs the registry read and every filter inside the try, so
				// their exceptions reach the catch below.
				var array = seq1.ToArray();
				if (array.Length == 0)
				{
					Console.WriteLine("Found no records.");
				}
				else
				{
					Console.WriteLine("Found {0} record(s):\n", array.Length);
					// Prints one mapping's key, or "no parameter" when the mapping has no
					// parameter.
					var action2 = new Action<IMapsToParameter>(controller => {
						var parameter = controller.Parameter;
						var parameter1 = parameter == null ? "no parameter" : parameter.ToString();
						Console.WriteLine("\t{0} [{1}]", controller.MappingKey, parameter1);
					});
					int slaveIndex;
					// A supplied slave index takes precedence, and the verbose switch is then not
					// read.
					if (parentUri.GetInt32ValueForArgument("slaveIndex", out slaveIndex))
					{
						foreach (var editorDictionary in array)
						{
							Console.WriteLine("{0}: {1}", editorDictionary.DestString, editorDictionary.ParameterControlProvider);
							var controllersAndMonitors = editorDictionary.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);
							// A null result is reported as that provider having no slave with the
							// given index.
							if (controllersAndMonitors == null)
							{
								Console.WriteLine(" No slave {0} for {1}", slaveIndex, editorDictionary.DestString);
							}
							else
							{
								Console.WriteLine(" Slave {0}:", slaveIndex);
								foreach (var mapsToParameter in controllersAndMonitors)
								{
									action2(mapsToParameter);
								}
							}
						}
					}
					else
					{
						// Without verbose only the slave keys are listed; with it, each slave's
						// mappings follow.
						var hasFlag = parentUri.ArgumentIsPresent("verbose");
						foreach (var editorDictionary in array)
						{
							Console.WriteLine("{0}: {1}", editorDictionary.DestString, editorDictionary.ParameterControlProvider);
							foreach (var keyValuePair in editorDictionary.ParameterControlProvider.AllControllersAndMonitors)
							{
								Console.WriteLine(" Slave {0}:", keyValuePair.Key);
								if (hasFlag)
								{
									foreach (var mapsToParameter in keyValuePair.Value)
									{
										action2(mapsToParameter);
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
				// Any failure ends the command with only the exception message printed; nothing is
				// rethrown.
				Console.WriteLine("Encountered an error querying parameter control: " + ex.Message);
			}
		}
		#endregion
	}

	/// <summary>
	/// Read-only view of a sub-host ID together with a slot's index and name.
	/// </summary>
	internal interface SolutionConverter
	{
		SubHostID SubHostId { get; }
		int SlotIndex { get; }
		string SlotName { get; }
	}
}
