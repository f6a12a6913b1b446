/*
 * Copies the console sample rate onto the local host's audio sample rate, once at construction and
 * again on every SampleRateChanged event from ConsoleSampleRateStatus.
 */
using	System.ComponentModel.Composition	;
using	PRIRORA.ConsoleIO							;
using	PRIRORA.IODevice							;
using	PRIRORA.SolraLor								;
using	PRIRORA.SolraLor.Domains						;
using	PRIRORA.UtilsLib							;
using	PRIRORA.UtilsLib.Composition				;

namespace	ConsoleIO
{
    /// <summary>
    /// Keeps the audio sample rate of the local host in step with the console sample rate.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal	sealed	class	HostSampleRateSynchroniser	:	ServerBootstrapComponent
    {
        HostSampleRateSynchroniser()
        {
            localHost	=	Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost	;
            ConsoleSampleRateStatus.Instance.SampleRateChanged	+=	OnSampleRateChanged	;
            // Pulls the current rate right after subscribing, so the host matches the console even
            // if no change event ever fires.
            UpdateHostSampleRate()	;
        }

        /// <summary>
        /// When the console rate has no value, GetValueOrDefault supplies the type's default.
        /// </summary>
        void	UpdateHostSampleRate	(	)	=>
                localHost.AudioSampleRate	=	ConsoleSampleRateStatus
                    .	Instance.SampleRate	.	GetValueOrDefault()	;

        void	OnSampleRateChanged	(	object	sender,	SampleRateEventArgs	e	)	=>
                UpdateHostSampleRate()	;

        readonly	Host	localHost	;
    }
}
