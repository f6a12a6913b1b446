/*
 * Caches a group of settings and writes each change through a DatabaseAttribute. UncheckMethod
 * loads the defaults straight into the fields. Each setter passes a ConfigScope key, the value and
 * the backing field as an out argument to ConnectPane, SelectNode or CloneResource, so the getter
 * returns whatever that call assigned. No setter in this class bounds its value.
 */
#region Using Directives

using System;

using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen;

#endregion // Using Directives

namespace AudioEngine
{
	// ProTection
	public class ViewScope
		{
			#region Class Data

			/// <summary>
			/// Readonly target of every setter; a null attribute makes any property assignment
			/// throw NullReferenceException.
			/// </summary>
			private readonly DatabaseAttribute nextPropStore;

			bool syncObjectCache;   // enabled
			bool activeManager;   // killSidechain
			XmlFileOptions wrapperDisposed;   // type
			float firstName; // attackTC
			float filterInitialized; // releaseTC
			float timerInstance;    // pegLevel
			float firstKeywords;  // maxGainReduction
			float outputLength;

			#endregion // Class Data


			#region Constructors

			/// <summary>
			/// The fields stay at their zero values until UncheckMethod is called, because the
			/// constructor does not call it.
			/// </summary>
			public ViewScope( DatabaseAttribute XmlNode )
			{
				nextPropStore = XmlNode;
			}

			/// <summary>
			/// Sets fields only, so nothing goes through the attribute. activeManager is the only
			/// flag that starts true, and timerInstance starts at -60.
			/// </summary>
			internal void UncheckMethod()
			{
				syncObjectCache = false;	// enabled
				activeManager = true;	// killSidechain
				wrapperDisposed = XmlFileOptions.lastUri;	// type
				firstName = (float)1000.0;	// attackTC
				filterInitialized = (float)1.0;	// releaseTC
				timerInstance = (float)-60.0;	// pegLevel
				firstKeywords = (float)0.0;	// maxGainReduction
				outputLength = (float)1.0;// sharpness
			}

			#endregion // Constructors


			#region Properties

			// Proc Enable
			public bool GenerateDockingPane
			{
				get { return syncObjectCache; }
				set { nextPropStore.ConnectPane( ConfigScope.keywordsPosition, value, out syncObjectCache ); }
			}

			// Kill Sidechain
			public bool DisableWindow
			{
				get { return activeManager; }
				set { nextPropStore.ConnectPane( ConfigScope.variableDisposed, value, out activeManager ); }
			}

			// Type
			public XmlFileOptions ExitActivator
			{
				get { return wrapperDisposed; }
				// CloneResource is generic, so the XmlFileOptions value passes through without a
				// cast.
				set { nextPropStore.CloneResource<XmlFileOptions>( ConfigScope.keywordsSet, value, out wrapperDisposed ); }
			}

			// Attack
			public float SortReference
			{
				get { return firstName; }
				set { nextPropStore.SelectNode( ConfigScope.parentColor, value, out firstName ); }
			}

			// Release
			public float CleanAddin
			{
				get { return filterInitialized; }
				set { nextPropStore.SelectNode( ConfigScope.keywordsID, value, out filterInitialized ); }
			}

			// Peg Level
			public float AttachNode
			{
				get { return timerInstance; }
				set { nextPropStore.SelectNode( ConfigScope.previousKeywords, value, out timerInstance ); }
			}

			// Max Gain Reduction
			public float InsertSymbol
			{
				get { return firstKeywords; }
				set { nextPropStore.SelectNode( ConfigScope.filterMap, value, out firstKeywords ); }
			}

			// sharpness
			public float CheckMenuItem
			{
				get { return outputLength; }
				set { nextPropStore.SelectNode( ConfigScope.containerInstance, value, out outputLength ); }
			}

    		#endregion
		}
}
