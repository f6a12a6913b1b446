/*
 * Finds the first ScreenConfigurationFile attribute across all elements of the options singleton's
 * ArgumentXElements, traces whether one was found, and constructs a ScreenConfiguration from its
 * value. Any element in the sequence may supply the attribute, not just the first. Exceptions are
 * traced, and are rethrown only when UnhandledExceptionsTerminateProcess is set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
	public static class ImageInfo
	{
		private static readonly SeverityTraceSource m_Ssts = new SeverityTraceSource( "ScreenConfigurationFile", SourceLevels.Warning );

		public static void ShowPage()
		{
			try
			{
				//
				// If we didn't get anything from the command line, we have nothing to do here
				//
				if( Singleton<OptionsFactory>.Instance.ArgumentXElements == null )
					return;

				var screenConfigurationFileAttribute = Singleton<OptionsFactory>.Instance.ArgumentXElements.Attributes( "ScreenConfigurationFile" ).FirstOrDefault();

				string screenConfigurationFile = screenConfigurationFileAttribute?.Value;

				if( screenConfigurationFileAttribute == null )
				{
					m_Ssts.TraceEvent( TraceEventType.Information, 0,
					                   "ScreenConfigDetect did not detect a valid ScreenConfigurationFile attribute" );
				}
				else
				{
					m_Ssts.TraceEvent( TraceEventType.Information, 0,
					                   "ScreenConfigDetect detected " + screenConfigurationFile + " to load screen data from." );
				}

				// This runs even when no attribute was found, so the constructor may receive null;
				// the new instance is not kept.
				new ScreenConfiguration( screenConfigurationFile );
			}
			catch( Exception e )
			{
				m_Ssts.TraceEvent( TraceEventType.Error, 0, "ScreenConfigDetect threw {0}", e );
				if( ProcessUtil.UnhandledExceptionsTerminateProcess )
					throw;
			}
		}
	}
}
