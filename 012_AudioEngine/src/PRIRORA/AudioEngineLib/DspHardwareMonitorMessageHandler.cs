/*
 * Subscribes one connection's CPU temperature and SFP status messages and decodes their payloads.
 * A temperature message becomes a dictionary keyed by sensor position and is raised through
 * DspCpuTempsRecvd. An SFP status message is read as four threshold sets, then three equal-length
 * blocks of per-module readings in the order current, maximum, minimum.
 */
using System;
using System.Collections.Generic;
using AudioEngine;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public class DspHardwareMonitorMessageHandler
    {
        #region Private Fields
        private const int VccIndex = 0;
        private const int TempIndex = 1;
        private const int TxPwrIndex = 2;
        private const int RxPwrIndex = 3;
        #endregion Private Fields

        #region Internal Constructors
        /// <summary>
        /// Internal, and it takes one connection, so each monitor builds its own handler for its
        /// own connection.
        /// </summary>
        internal DspHardwareMonitorMessageHandler(Connection connection)
        {
            connection.AddActivator(RxCmd.DspCpuTempsRecvd, OnDspCpuTempsMessage);
            connection.AddActivator(RxCmd.SfpStatus, OnSfpStatusMessage);
        }
        #endregion Internal Constructors

        #region Private Methods
        private void OnSfpStatusMessage(ConnectionConverter payload)
        {            
            // Each of the four sets is read in the order high alarm, low alarm, high warning, low
            // warning. This differs from the property order, and swapping these reads would
            // mislabel the limits.
            ThresholdSet[] thresholds = new ThresholdSet[] { new ThresholdSet(), new ThresholdSet(), new ThresholdSet(), new ThresholdSet() };
            for (int thresholdIndex = 0; thresholdIndex < 4; thresholdIndex++)
            {
                thresholds[thresholdIndex].HighAlarm = payload.NavigateTextFile();
                thresholds[thresholdIndex].LowAlarm = payload.NavigateTextFile();
                thresholds[thresholdIndex].HighWarning = payload.NavigateTextFile();
                thresholds[thresholdIndex].LowWarning = payload.NavigateTextFile();
            }
            // A single count sizes all three blocks. With a count of 2, the payload must hold 6
            // module records. A count of 0 gives empty arrays, and a negative count makes the
            // array allocation throw OverflowException.
            int tempCount = payload.BatchBuildGroup();
            ResourceLoader[] currentSfpData = new ResourceLoader[tempCount];
            for (int tempIndex = 0; tempIndex < tempCount; tempIndex++)
            {
                // Each record is a flag followed by four floats. SfpPresent is the negation of
                // that flag.
                currentSfpData[tempIndex] = new ResourceLoader
                {
                    SfpPresent = !payload.SearchPath(),
                    Vcc = payload.NavigateTextFile(),
                    Temp = payload.NavigateTextFile(),
                    TxPwr = payload.NavigateTextFile(),
                    RxPwr = payload.NavigateTextFile()
                };
            }

            // The maximum block follows right after the current block, with the same record
            // layout.
            ResourceLoader[] maxSfpData = new ResourceLoader[tempCount];
            for (int tempIndex = 0; tempIndex < tempCount; tempIndex++)
            {
                maxSfpData[tempIndex] = new ResourceLoader
                {
                    SfpPresent = !payload.SearchPath(),
                    Vcc = payload.NavigateTextFile(),
                    Temp = payload.NavigateTextFile(),
                    TxPwr = payload.NavigateTextFile(),
                    RxPwr = payload.NavigateTextFile()
                };
            }

            // The minimum block comes last, with the same layout again.
            ResourceLoader[] minSfpData = new ResourceLoader[tempCount];
            for (int tempIndex = 0; tempIndex < tempCount; tempIndex++)
            {
                minSfpData[tempIndex] = new ResourceLoader
                {
                    SfpPresent = !payload.SearchPath(),
                    Vcc = payload.NavigateTextFile(),
                    Temp = payload.NavigateTextFile(),
                    TxPwr = payload.NavigateTextFile(),
                    RxPwr = payload.NavigateTextFile()
                };
            }
        }

        /// <summary>
        /// Keys run from 0 to count-1 in read order, so Add never hits a duplicate. A count of 0
        /// still raises the event, with an empty dictionary.
        /// </summary>
        private void OnDspCpuTempsMessage(ConnectionConverter payload)
        {
            Dictionary<int, float> sensors = new Dictionary<int, float>();
            int sensorCount = payload.BatchBuildGroup();
            for (int sensorIndex = 0; sensorIndex < sensorCount; sensorIndex++)
            {
                float sensorValue = payload.NavigateTextFile();
                sensors.Add(sensorIndex, sensorValue);
            }
            // With no subscriber, the parsed readings are simply dropped.
            DspCpuTempsRecvd?.Invoke(this, new IntFloatDictionaryValueEventArgs(sensors));
        }
        #endregion Private Methods

        #region Public Events
        public event EventHandler<IntFloatDictionaryValueEventArgs> DspCpuTempsRecvd;
        #endregion Public Events
    }        
}
