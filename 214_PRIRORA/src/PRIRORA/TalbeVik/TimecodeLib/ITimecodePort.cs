namespace PRIRORA.TalbeVik.TimecodeLib
{
        using System;
        using InputActionLib;
        using NetworkTypes;
        using NetworkTypes.TimecodeLib;
        

        

        /// <summary>Contract for a timecode port having a settable TimeBaseValue that can raise an event when it changes.</summary>
        /// <remarks>Inherits (effectively) from PropertyItem class, so at the moment the two can't be separated.</remarks>
        public interface ITimecodePort
        {
                /// <summary>Gets the port's UID within the context of a container (for instance Timecode Manager).</summary>
                int TimecodePortUid { get; }

                /// <summary>Gets the port's name.</summary>
                string TimecodePortName { get; }
                
                /// <summary>Gets the current frame rate.</summary>
                CFrameRate CurrentFrameRate { get; }

                /// <summary>
                /// True if we last received an MMC locate command, false if we last received a 'normal' timecode value, 
                /// for instance if we have received LTC or Quarter Frame and then an MMC locate is received, out latest timecode
                /// is via MMC, not via QF or LTC, so LastTimecodeWasMmcLocate would get set to true.
                /// </summary>
                bool LastTimecodeWasMmcLocate { get; }

                /// <summary>Try to set the frame rate.</summary>
                /// <param name="frameRate">The frame rate to set.</param>
                /// <returns>True on successful setting of the frame rate.</returns>
                bool TrySetFrameRate(CFrameRate frameRate);

                /// <summary>Event which is raised when the time base changes.</summary>
                event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived;

                /// <summary>Event which is raised when the time base changes.</summary>
                event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived;

                /// <summary>Event which is raised when the frame rate changes.</summary>
                event EventHandler<CFrameRate> FrameRateChanged;

                /// <summary>Raised when the timecode source changes.</summary>
                event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged;

                /// <summary>Raised when LastTimecodeWasMmcLocate changes.</summary>
                event EventHandler<BoolValueEventArgs> LastTimecodeWasMmcLocateChanged;

                /// <summary>Gets the frame rates available in the current Timecode source.</summary>
                /// <returns>The frame rates.</returns>
                eFrameRate FrameRatesAvailableInCurrentSource();

                TimecodeSourceNames ValidSources { get; }

                TimecodeSourceNames CurrentSource { get; set; }
        }
        
}
