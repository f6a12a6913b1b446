/*
 * Takes the ProductHardwarePlatform attribute from the first element of the options singleton's
 * ArgumentXElements and passes its value to both the TalbeVik ProcessUtil and SystemFilePaths
 * initializers. A null collection, an empty sequence or a missing attribute all end in the same
 * error trace. Any exception is traced, and is rethrown only when
 * UnhandledExceptionsTerminateProcess is set.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
	public static class BookmarkLoader
	{
		private static readonly SeverityTraceSource m_Ssts = new SeverityTraceSource( "ProductPlatformDetect", SourceLevels.Information );

		public static void ShowPage()
		{
			try
			{
				if( Singleton<OptionsFactory>.Instance.ArgumentXElements != null )
				{
					var element = Singleton<OptionsFactory>.Instance.ArgumentXElements.FirstOrDefault();
					if( element != null )
					{
						var attribute = element.Attribute( "ProductHardwarePlatform" );
						if( attribute != null )
						{
							PRIRORA.TalbeVik.ProcessUtil.InitFromProductHardwarePlatform( attribute.Value );
							PRIRORA.TalbeVik.SystemFilePaths.InitFromProductHardwarePlatform( attribute.Value );
							// Leaving here is the only path that skips the error trace below.
							return;
						}
					}
				}

				m_Ssts.TraceEvent( TraceEventType.Error, 0, "DetectFromConfig did not find any valid XML config data" );
			}
			catch( Exception e )
			{
				m_Ssts.TraceEvent( TraceEventType.Error, 0, "DetectFromConfig threw {0}", e );
				if( PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess )
					throw;
			}
		}
	}
}
