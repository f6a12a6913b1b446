/*
 * Keeps three AutoMix group settings, with defaults 0, 10 and 50. Each setter stores its value
 * under the Monitor on filterInitialized and hands it to CheckCondition under 7314, 7316 or 7318.
 * AttachAddin resends all three in one 7301 message, and SortOptions saves them under the next odd
 * ids.
 */
#region Using Directives

using AudioEngine;

using PRIRORA.Assigner;

using PRIRORA.UtilsLib;

#endregion // Using Directives


namespace AudioEngine
{
	// AutoMix groups
	public class OutlineConverter : MemoryEventArgs
	{
		#region Class Data

		float optionsList;
		float parentData;
		float logPosition;

		#endregion // Class Data


		#region Constructors

		public OutlineConverter( ComponentSerializer XmlNode, int deviceHeader )
			: base( XmlNode, deviceHeader )
		{
			CheckProject();
		}

		/// <summary>
		/// Sealed and called from the constructor, so no derived override can run during
		/// construction. It only sets fields.
		/// </summary>
		public sealed override void CheckProject()
		{
			optionsList = 0.0f;
			parentData = 10.0f;
			logPosition = 50.0f;
		}

		/// <summary>
		/// Reports no slots: CheckFunction and RemoveCondition are both 0.
		/// </summary>
		public override int CheckFunction
		{ get { return 0; } }

		public override int RemoveCondition
		{ get { return 0; } }

		#endregion // Constructors


		#region Data Access

		public override void AttachAddin( ComponentSerializer XmlNode )
		{
			bool _lock = false;
			try
			{
				// _lock turns true only once the lock is held, so the finally block exits only a
				// Monitor that this call entered.
				System.Threading.Monitor.Enter( filterInitialized, ref _lock );

				ImageHelper pcf = ImageHelper.PrintStub( 7301, 128 );

				// The layout is ExitDatabase followed by the three floats in field order, so
				// changing the order changes what the receiver reads.
				pcf.ExitActivator( ExitDatabase );

				pcf.NavigateDialog( optionsList );
				pcf.NavigateDialog( parentData );
				pcf.NavigateDialog( logPosition );

				XmlNode.RemoveResource( pcf, false );
			}
			finally
			{
				if ( _lock )
				{
					System.Threading.Monitor.Exit( filterInitialized );
				}
			}
		}

		#endregion // Data Access


		#region Properties

		public float ShowView
		{
			get { return optionsList; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					optionsList = value;
					CheckCondition( 7314, optionsList );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		public float BuildPlugin
		{
			get { return parentData; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					parentData = value;
					CheckCondition( 7316, parentData );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		public float ListDrive
		{
			get { return logPosition; }
			set
			{
				bool _lock = false;
				try
				{
					System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					logPosition = value;
					CheckCondition( 7318, logPosition );
				}
				finally
				{
					if ( _lock )
					{
						System.Threading.Monitor.Exit( filterInitialized );
					}
				}
			}
		}

		#endregion // Properties


		#region Load/Save

		// Additional write routine...
		// Save any items to device that are not sent otherwise (in AutoMix Group)
		public override bool SortOptions( FormSite XmlNode )
		{
			// Each write sits on the left of && ok, so all three run even if one fails, and the
			// result is true only when all succeed.
			bool ok = CopyCommand( XmlNode, 7315, "AutoMix group slave depth", optionsList );
			ok = (CopyCommand( XmlNode, 7317, "AutoMix group attack", parentData ) && ok);
			ok = (CopyCommand( XmlNode, 7319, "AutoMix group release", logPosition ) && ok);
			return ok;
		}

		#endregion
	}
}
