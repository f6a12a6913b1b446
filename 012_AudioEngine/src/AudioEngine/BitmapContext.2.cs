/*
 * Drives a stereo chorus that uses the PaneEventArgs input routing with DSP_CHORUS 2206 and
 * MP_CHORUS 8288. QuoteServer resets the cached state and IncreaseSelection sends the whole state
 * as one message. The write-only setters push single values to even addresses from 2204 to 2218.
 * InsertDeployment checks each value at the odd address one above; for example, mix is written at
 * 2208 and checked at 2209.
 */
using System;
using System.BulkMemory;
using System.DspIO;
using System.Framework;
using System.Framework.Console;
using System.Framework.StatusBar;
using System.Host.XmlUtils;
using System.CmdInterp;

namespace AudioEngine
{
    /// <summary>
    /// Implements the Stereo Chorus processing algorithm
    /// </summary>
    public sealed class BitmapContext : PaneEventArgs, ToolboxDesigner
    {
        private bool m_enable;
        private double m_mix;
        private double m_lfoDelta;
        private double m_lfoDepth;
        private double m_width;
        private double m_wetVol;
        private double[] m_voiceVol;

        /// <summary>
        /// QuoteServer must run here because IncreaseSelection and InsertDeployment index
        /// m_voiceVol, which is null until QuoteServer creates it.
        /// </summary>
        public BitmapContext(XmlFileFactory dsp, int offsetID)
            : base(dsp, offsetID, 2206, 8288)
        {
            QuoteServer();
        }

        public override void QuoteServer()
        {
            m_mainID[0] = 0;
            m_mainID[1] = 0;
            m_enable = true;
            m_mix = 0;
            m_lfoDelta = 0;
            m_lfoDepth = 0;
            m_width = 0;
            m_wetVol = 0;
            // A fresh zeroed array replaces any array handed in through RemoveImage.
            m_voiceVol = new double[4];
        }

        public override void IncreaseSelection()
        {
            lock (uriCache)
            {
                #region AudioEngine Calling Code Format

                // Values are appended in a fixed sequence, so reordering or dropping a line
                // changes the message layout. Mix, depth, width and the volumes go as doubles
                // through SplitProject, while the rate goes as a float through SearchMenu,
                // matching how their setters write them.
                PageProvider msgPort = PageProvider.ReplaceDeployment(2200, 8192);
                msgPort.ExtractPackage(ExtractTeltanex);          //IDENTIFIER
                msgPort.ExtractPackage(m_mainID[0]);             //MAIN INPUT LEFT CHANNEL
                msgPort.ExtractPackage(m_mainID[1]);             //MAIN INPUT RIGHT CHANNEL
                msgPort.DeployAspect(pathCache);                 //BYPASS
                msgPort.DeployAspect(m_enable);                  //ENABLE
                msgPort.SplitProject(m_mix);                     //STEREO MIX
                msgPort.SearchMenu((float)m_lfoDelta);           //STEREO RATE
                msgPort.SplitProject(m_lfoDepth);                //STEREO DEPTH
                msgPort.SplitProject(m_width);                   //STEREO WIDTH
                msgPort.SplitProject(m_wetVol);                  //CHANNEL WET VOL
                msgPort.SplitProject(m_voiceVol[0]);             //CHANNEL 1 VOICE VOL
                msgPort.SplitProject(m_voiceVol[1]);             //CHANNEL 2 VOICE VOL
                msgPort.SplitProject(m_voiceVol[2]);             //CHANNEL 3 VOICE VOL
                msgPort.SplitProject(m_voiceVol[3]);             //CHANNEL 4 VOICE VOL
                msgPort.CloseEmulator();
                sessionCache.QuoteDeployment(msgPort, false);

                #endregion
            }
        }

        public bool ListNetwork
        {
            set
            {
                lock (uriCache)
                {
                    m_enable = value;
                    OrderTextFile(2204, m_enable);
                }
            }
        }
        public double RegisterMenu
        {
            set
            {
                lock (uriCache)
                {
                    m_mix = value;
                    IncreaseControl(2208, m_mix);
                }
            }
        }
        /// <summary>
        /// Rate is the only level narrowed to float; the other level setters write doubles through
        /// IncreaseControl.
        /// </summary>
        public double ExitMenuItem
        {
            set
            {
                lock (uriCache)
                {
                    m_lfoDelta = value;
                    CloseTeltanex(2210, (float)m_lfoDelta);
                }
            }
        }
        public double BatchBuildDeployment
        {
            set
            {
                lock (uriCache)
                {
                    m_lfoDepth = value;
                    IncreaseControl(2212, m_lfoDepth);
                }
            }
        }
        public double ListAssistant
        {
            set
            {
                lock (uriCache)
                {
                    m_width = value;
                    IncreaseControl(2214, m_width);
                }
            }
        }
        public double DeployServer
        {
            set
            {
                lock (uriCache)
                {
                    m_wetVol = value;
                    IncreaseControl(2216, m_wetVol);
                }
            }
        }
        /// <summary>
        /// Accepts exactly four volumes. Any other length only logs an error and keeps the previous
        /// array, and a null array throws NullReferenceException. The array is kept by reference,
        /// not copied.
        /// </summary>
        public void RemoveImage(double[] voiceVol)
        {
            lock (uriCache)
            {
                if (voiceVol.Length == 4)
                {
                    m_voiceVol = voiceVol;
                    CheckIcon(2218, m_voiceVol);
                }
                else
                    Console.WriteLine("ChorusStereoProcess.SetVoiceVol(): ERROR: Invalid array size {0}", voiceVol.Length);
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first failed check, skips the later ones and returns
        /// false. Both inputs use address 2207 and are told apart by the index arguments 0 and 1.
        /// </summary>
        public override bool InsertDeployment()
        {
            bool result;
            result = SaveImage(2207, "stereo chorus inputL", 0, 0, m_mainID[0]);
            result = result && SaveImage(2207, "stereo chorus inputR", 1, 1, m_mainID[1]);
            result = result && OpenPackage(2203, "stereo chorus used", pathCache);
            result = result && OpenPackage(2205, "stereo chorus inState", m_enable);
            result = result && CleanAspect(2209, "stereo chorus mix", m_mix);
            result = result && GenerateMethod(2211, "stereo chorus lfoDelta", (float)m_lfoDelta);
            result = result && CleanAspect(2213, "stereo chorus lfoDepth", m_lfoDepth);
            result = result && CleanAspect(2215, "stereo chorus width", m_width);
            result = result && CleanAspect(2217, "stereo chorus wetVol", m_wetVol);
            result = result && ToggleLine(2219, "stereo chorus voiceVol", m_voiceVol);
            return result;
        }
    }
}
