/*
 * Mirrors the controls of a phaser DSP object through three paths: property setters send single
 * values, CopyLine queues one packet holding every field, and FormatPartition uploads all state.
 * Each setter's ID pairs with an upload ID one higher, for example 2520 when feedback changes and
 * 2521 in the full upload. Setters and CopyLine hold the nameHandle lock while they touch fields.
 */
using System;
using DspIO;
using PRIRORA.NetworkTypes;
using PriroraNetworkTypes;

namespace AudioEngine
{
	public class LineResolver : NetworkManager, MenuStream, PageTree	// Implements a callable Classic Phaser
	{
		// Public constructor
		public LineResolver( ContextDictionary refContext, int refPos  ) : base( refContext, refPos, 2506, 8496 )
		{
			this.ConnectTeltanex();
			return;
		}

		// For setting Controls
		override public void ConnectTeltanex()
		{
			// previousUserData is a single int here and is uploaded as the input route. Of the
			// fields set below, only lastCategory (44100.0) and nameCollection (1) start non-zero.
			this.previousUserData = 0;
			this.dataMap = false;
			this.syncObjectID = 0.0f;
			this.rootPath = 0.0f;
			this.captionList = 0.0; // 0.0 to unity
			this.lastPath = 0.0;
			this.currentTimer = 0.0f; // 0.0 to unity
			this.firstGenerator = 0.0;
			this.reasonLength = 0.0f; // log(Hz)
			this.lastCategory = 44100.0; // sample rate
			this.nameCollection = 1;
			return;
		}

		// For reading Controls
		public override void CopyLine()
		{
			lock( this.nameHandle )	// ensure only one thread at a time in here to keep the outgoing buffer for only this thread
			{
				// Unlike the upload order, dataMap is written before previousUserData; the packet
				// layout follows this write order, not the order the fields are declared in.
				PathDesigner mxMsg = PathDesigner.ShowDockingPane( 2500, 8192 );
				mxMsg.HideXmlFile( this.SplitTreeNode );	// Body Flag
				mxMsg.SelectDevice( this.containerInstance );
				mxMsg.SelectDevice( this.dataMap );
				mxMsg.HideXmlFile( this.previousUserData );
				mxMsg.IncreaseServer( this.syncObjectID );
				mxMsg.IncreaseServer( this.rootPath );
				mxMsg.CloseMethod( this.captionList );
				mxMsg.CloseMethod( this.lastPath );
				mxMsg.IncreaseServer( this.currentTimer );
				mxMsg.CloseMethod( this.firstGenerator );
				mxMsg.IncreaseServer( this.reasonLength );
				mxMsg.CloseMethod( this.lastCategory );
				mxMsg.HideXmlFile( this.nameCollection );
				mxMsg.SearchPackage();	// finalise & pack the buffer for the DSP

				this.idInstance.DisconnectBookmark( mxMsg,false );	// queue the packet to be sent to the DSP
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
					this.HideDisk( 2504, this.dataMap );
				}
			}
		}

		public float DetachDialog
		{
			// syncObjectID is sent as 2510 here and as dezipCoeff (2511) in FormatPartition;
			// rootPath follows the same pattern with 2514 and 2515.
			set
			{
				lock( this.nameHandle )
				{
					this.syncObjectID = value;
					this.LoadPath( 2510, this.syncObjectID );
				}
			}
		}

		public float EditDomain
		{
			set
			{
				lock( this.nameHandle )
				{
					this.rootPath = value;
					this.LoadPath( 2514, this.rootPath );
				}
			}
		}

		public double AddDirectory
		{
			set
			{
				lock( this.nameHandle )
				{
					this.captionList = value;
					this.DisconnectDeployment( 2508, this.captionList );
				}
			}
		}

		public double UpdatePane
		{
			set
			{
				lock( this.nameHandle )
				{
					this.lastPath = value;
					this.DisconnectDeployment( 2520, this.lastPath );
				}
			}
		}

		public float AddSolution
		{
			set
			{
				lock( this.nameHandle )
				{
					this.currentTimer = value;
					this.LoadPath( 2522, this.currentTimer );
				}
			}
		}

		public double UncheckIcon
		{
			set
			{
				lock( this.nameHandle )
				{
					this.firstGenerator = value;
					this.DisconnectDeployment( 2524, this.firstGenerator );
				}
			}
		}

		public float RegisterTreeNode
		{
			set
			{
				lock( this.nameHandle )
				{
					this.reasonLength = value;
					this.LoadPath( 2516, this.reasonLength );
				}
			}
		}

		double PageTree.FormatCommand
		{
			// This is an explicit interface implementation, so the setter can be reached only
			// through a PageTree reference, not through a LineResolver variable.
			set
			{
				lock( this.nameHandle )
				{
					this.lastCategory = value;
					this.DisconnectDeployment( 2518, this.lastCategory );
				}
			}
		}

		public int EditActivator
		{
			set
			{
				// No range check is made here; the pole count is stored and sent exactly as given.
				lock( this.nameHandle )
				{
					this.nameCollection = value;
					this.UnregisterForm( 2512, this.nameCollection );
				}
			}
		}

		// Upload all object state to DSP object
		public override bool FormatPartition()
		{
			// Starting from true lets every step take the same && form. The first failed upload
			// stops the rest, so if the mix upload fails, nothing from feedback onward is sent.
			bool bSucceed = true;
			// The route goes through ReplaceDomain, the same int upload used for the poles count
			// at the end.
			bSucceed = bSucceed && this.ReplaceDomain( 2507, "classic phaser input route", this.previousUserData );
			bSucceed = bSucceed && this.CleanSymbol( 2503, "classic phaser used", this.containerInstance );
			bSucceed = bSucceed && this.CleanSymbol( 2505, "classic phaser inState", this.dataMap );
			bSucceed = bSucceed && this.OrderMemory( 2511, "classic phaser dezipCoeff", this.syncObjectID );
			bSucceed = bSucceed && this.OrderMemory( 2515, "classic phaser dezipCoeffPoles", this.rootPath );
			bSucceed = bSucceed && this.UncheckDrive( 2509, "classic phaser mix", this.captionList );
			bSucceed = bSucceed && this.UncheckDrive( 2521, "classic phaser feedback", this.lastPath );
			bSucceed = bSucceed && this.OrderMemory( 2523, "classic phaser LFODelta", this.currentTimer );
			bSucceed = bSucceed && this.UncheckDrive( 2525, "classic phaser LFODepth", this.firstGenerator );
			bSucceed = bSucceed && this.OrderMemory( 2517, "classic phaser centerFreq", this.reasonLength );
			bSucceed = bSucceed && this.UncheckDrive( 2519, "classic phaser sampleRate", this.lastCategory );
			bSucceed = bSucceed && this.ReplaceDomain( 2513, "classic phaser poles", this.nameCollection );

			return bSucceed;
		}

		private	// Private Object Variables
			bool dataMap;
			float syncObjectID;
			float rootPath;
			double captionList;
			double lastPath;
			float currentTimer;
			double firstGenerator;
			float reasonLength;
			double lastCategory;
			int nameCollection;
	}
}
