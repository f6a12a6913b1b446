/*
 * Mirrors a limiter DSP object that has two input gates: gate 0 carries the main route and gate 1
 * a sidechain route, which is used only while activeFilter is true. HideIcon stores a gate's route
 * and forwards it. DisableDockingPane re-sends the second slot with the value from DisposeMethod,
 * which is previousLine when activeFilter is false and childCategory when it is true. The other
 * controls follow the usual pattern of setter, whole-state CopyLine packet and FormatPartition
 * upload, with each upload ID one above its setter ID.
 */
using System;
using DspIO;
using PRIRORA.NetworkTypes;
using PriroraNetworkTypes;

namespace AudioEngine
{
	public sealed class ProjectList : ActionContext, MenuStream, StreamAttribute // Implements a callable Limiter
	{
		// Public constructor
		public ProjectList( ContextDictionary refContext, int refPos  ) : base( refContext, refPos )
		{
			// Unlike the sibling classes, these IDs are kept in fields rather than passed to the
			// base constructor: firstOptions addresses the route messages, and the other two feed
			// InsertDomain.
			this.firstOptions = 3110;
			this.valuesHeader = 8944;
			this.containerDisposed = 9024;
			ConnectTeltanex();
			return;
		}

		// For setting Controls
		override public void ConnectTeltanex()
		{
			this.previousLine = 0;
			this.childCategory = 0;
			// Both group fields start equal to SplitTreeNode from the base class, cast to uint.
			this.colorInitialized = (uint)this.SplitTreeNode;
			this.nextUrl = (uint)this.SplitTreeNode;
			this.dataMap = false;
			this.logLength = false;
			this.outputHandle = 0.0f; // dB, default to unity (no gain)
			this.previousTimer = 1.0f; // default to unity (no gain)
			this.captionList = 1.0f; // unity
			this.activeFilter = false;
			return;
		}

		// ClipKiller properties
		public override int EnableStream
		{
			get
			{
				// Constant 2, whatever the object state.
				return 2;
			}
		}

		// Look-Ahead properties
		public override int OrderRegistry
		{
			get
			{
				return 2;
			}
		}

		// For reading Controls
		public override void CopyLine()
		{
			lock( this.nameHandle )	// ensure only one thread at a time in here to keep the outgoing buffer for only this thread
			{
				PathDesigner mxMsg = PathDesigner.ShowDockingPane( 3100, 8192 );
				mxMsg.HideXmlFile( this.SplitTreeNode );	// Body Flag
				mxMsg.SelectDevice( this.containerInstance );
				mxMsg.PrintFile( this.colorInitialized );
				mxMsg.PrintFile( this.nextUrl );
				mxMsg.HideXmlFile( this.previousLine );
				// Sends the route currently in effect for the second slot, not childCategory
				// directly.
				mxMsg.HideXmlFile( this.DisposeMethod() );
				mxMsg.SelectDevice( this.dataMap );
				mxMsg.SelectDevice( this.logLength );
				mxMsg.IncreaseServer( this.outputHandle );
				mxMsg.IncreaseServer( this.previousTimer );
				mxMsg.IncreaseServer( this.captionList );
				mxMsg.SearchPackage();	// finalise & pack the buffer for the DSP

				this.idInstance.DisconnectBookmark( mxMsg,false );	// queue the packet to be sent to the DSP
			}
			return;
		}

		public override void HideIcon( int refGate, int refState )
		{
			lock( this.nameHandle )
			{
				// While activeFilter is false, setting gate 0 also re-sends slot 1 with the same
				// route, so slot 1 follows the main input. A gate 1 change is only stored, and
				// sent only once activeFilter is true. Gates other than 0 and 1 are ignored.
				if( refGate == 0 )
				{
					this.previousLine = refState;
					this.ResolveView( this.firstOptions, 0, this.previousLine );
					if( !this.activeFilter )
					{
						this.DisableDockingPane();	// Just request the same state back
					}
				}
				else if( refGate == 1 )
				{
					this.childCategory = refState;
					if( this.activeFilter )
					{
						this.DisableDockingPane();	// Just request the same state back
					}
				}
			}
			return;
		}

		public override int OpenWindow( int refGate )
		{
			// Any gate other than 0 or 1 returns 0.
			int refState = 0;
			lock( this.nameHandle )
			{
				if( refGate == 0 )
				{
					refState = this.previousLine;
				}
				else if( refGate == 1 )
				{
					refState = this.childCategory;
				}
			}
			return refState;
		}

		public override int InsertDomain( int refGate )
		{
			// Any gate other than 0 selects containerDisposed; for example, gate 1 gives 9024 +
			// SplitTreeNode.
			int refId = ( refGate == 0 ) ? this.valuesHeader : this.containerDisposed;
			return ( refId + SplitTreeNode );
		}

		private int DisposeMethod()
		{
			if( !this.activeFilter )
			{
				return this.previousLine;
			}
			else
			{
				return this.childCategory;
			}
		}

		private void DisableDockingPane()
		{
			// C# locks are re-entrant, so HideIcon and FindDialog, which already hold nameHandle,
			// can call this without deadlock.
			lock( this.nameHandle )
			{
				this.ResolveView( this.firstOptions, 1, DisposeMethod() );
			}
			return;
		}

		// SETTERS of public facing variables
		public bool QuoteToolbox
		{
			set
			{
				lock( this.nameHandle )
				{
					this.dataMap = value;
					this.HideDisk( 3108, this.dataMap );
				}
			}
		}

		public uint ToggleAction
		{
			set
			{
				lock( this.nameHandle )
				{
					this.colorInitialized = value;
					this.ReplaceMemory( 3104, this.colorInitialized );
				}
			}
		}

		public uint CleanMenuItem
		{
			set
			{
				lock( this.nameHandle )
				{
					this.nextUrl = value;
					this.ReplaceMemory( 3106, this.nextUrl );
				}
			}
		}

		public bool SplitConnection
		{
			set
			{
				lock( this.nameHandle )
				{
					this.logLength = value;
					this.HideDisk( 3118, this.logLength );
				}
			}
		}

		public float DeleteDomain
		{
			set
			{
				lock( this.nameHandle )
				{
					this.outputHandle = value;
					this.LoadPath( 3114, this.outputHandle );
				}
			}
		}

		public float ResolveDatabase
		{
			set
			{
				lock( this.nameHandle )
				{
					this.previousTimer = value;
					this.LoadPath( 3116, this.previousTimer );
				}
			}
		}

		public float AddDirectory
		{
			set
			{
				lock( this.nameHandle )
				{
					this.captionList = value;
					this.LoadPath( 3112, this.captionList );
				}
			}
		}

		public bool FindDialog
		{
			set
			{
				lock( this.nameHandle )
				{
					this.activeFilter = value;
					// Toggling re-sends slot 1 at once; turning it on switches slot 1 from
					// previousLine to childCategory.
					this.DisableDockingPane();	// Update state if needed
				}
			}
		}

		// Upload all object state to DSP object
		public override bool FormatPartition()
		{
			// A failed upload skips every later one in the chain and the method returns false.
			bool bSucceed = this.CleanSymbol( 3103, "LMC used", this.containerInstance );
			bSucceed = bSucceed && this.ExtractQueue( 3105, "LMC read group", this.colorInitialized );
			bSucceed = bSucceed && this.ExtractQueue( 3107, "LMC write group", this.nextUrl );
			bSucceed = bSucceed && this.EditQueue( 3111, "LMC main input route", 0, 0, this.previousLine );
			// The sidechain upload uses the route in effect, so it matches what DisableDockingPane
			// last sent.
			bSucceed = bSucceed && this.EditQueue( 3111, "LMC sidechain input route", 1, 1, this.DisposeMethod() );
			bSucceed = bSucceed && this.CleanSymbol( 3109, "LMC inState", this.dataMap );
			bSucceed = bSucceed && this.CleanSymbol( 3119, "LMC EQ In", this.logLength );
			bSucceed = bSucceed && this.OrderMemory( 3115, "LMC amount", this.outputHandle );
			bSucceed = bSucceed && this.OrderMemory( 3117, "LMC make up", this.previousTimer );
			bSucceed = bSucceed && this.OrderMemory( 3113, "LMC mix", this.captionList );

			return bSucceed;
		}

		private	// Private Object Variables
			int firstOptions;
			int valuesHeader;
			int containerDisposed;
			int previousLine;
			int childCategory;
			uint colorInitialized;
			uint nextUrl;
			bool dataMap;
			bool logLength;
			float outputHandle;
			float previousTimer;
			float captionList;
			bool activeFilter;
	}
}
