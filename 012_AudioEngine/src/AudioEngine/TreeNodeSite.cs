/*
 * Drives a vocal chorus that uses the PaneEventArgs input routing with DSP_CHORUS 2006 and
 * MP_CHORUS 8144, sending every level as a float. QuoteServer resets the state and
 * IncreaseSelection sends it whole in a message built at 2000. The setters write single values to
 * even addresses from 2004 to 2016. Voice volumes have no per-address write: RemoveImage sends all
 * four in a message at 2018, and GetDat requests them back at 2019 and compares them.
 * InsertDeployment runs GetDat as its last check.
 */
using System;
using System.BulkMemory;
using System.DspIO;
using System.Framework;
using System.Framework.Console;
using System.Framework.StatusBar;
using System.CmdInterp;
using System.Host.XmlUtils;

namespace AudioEngine
{
    /// <summary>
    /// Implements the Vocal Chorus processing algorithm
    /// </summary>        
    public sealed class TreeNodeSite : PaneEventArgs, ToolboxDesigner
    {
        private bool m_enable;
        private double m_mix;
        private double m_lfoDelta;
        private double m_lfoDepth;
        private double m_width;
        private double m_wetVol;
        private double[] m_voiceVol;

        /// <summary>
        /// QuoteServer must run here because IncreaseSelection and GetData index m_voiceVol, which
        /// is null until QuoteServer creates it.
        /// </summary>
        public TreeNodeSite(XmlFileFactory dsp, int offsetID)
            : base(dsp, offsetID, 2006, 8144)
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
            m_voiceVol = new double[4];
        }
        /// <summary>
        /// Uses the same field sequence as the stereo chorus message, but every level is sent as a
        /// float through SearchMenu. The append sequence defines the layout, so lines must not be
        /// reordered.
        /// </summary>
        public override void IncreaseSelection()
        {
            lock (uriCache)
            {
                #region AudioEngine Calling Code Format

                PageProvider msgPort = PageProvider.ReplaceDeployment(2000, 8192);
                msgPort.ExtractPackage(ExtractTeltanex);             //IDENTIFIER
                msgPort.ExtractPackage(m_mainID[0]);               //MAIN INPUT LEFT CHANNEL
                msgPort.ExtractPackage(m_mainID[1]);               //MAIN INPUT RIGHT CHANNEL
                msgPort.DeployAspect(pathCache);                   //BYPASS
                msgPort.DeployAspect(m_enable);                    //ENABLE
                msgPort.SearchMenu((float)m_mix);                  //SURROUND MIX
                msgPort.SearchMenu((float)m_lfoDelta);             //SURROUND RATE
                msgPort.SearchMenu((float)m_lfoDepth);             //SURROUND DEPTH
                msgPort.SearchMenu((float)m_width);                //STEREO WIDTH
                msgPort.SearchMenu((float)m_wetVol);               //CHANNEL WET VOL
                msgPort.SearchMenu((float)m_voiceVol[0]);          //CHANNEL 1 VOICE VOL
                msgPort.SearchMenu((float)m_voiceVol[1]);          //CHANNEL 2 VOICE VOL
                msgPort.SearchMenu((float)m_voiceVol[2]);          //CHANNEL 3 VOICE VOL
                msgPort.SearchMenu((float)m_voiceVol[3]);          //CHANNEL 4 VOICE VOL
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
                    OrderTextFile(2004, m_enable);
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
                    CloseTeltanex(2008, (float)m_mix);
                }
            }
        }
        public double ExitMenuItem
        {
            set
            {
                lock (uriCache)
                {
                    m_lfoDelta = value;
                    CloseTeltanex(2010, (float)m_lfoDelta);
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
                    CloseTeltanex(2012, (float)m_lfoDepth);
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
                    CloseTeltanex(2014, (float)m_width);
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
                    CloseTeltanex(2016, (float)m_wetVol);
                }
            }
        }
        /// <summary>
        /// Only a four-element array is accepted and sent. Other lengths log an error and leave the
        /// previous volumes, and null throws NullReferenceException. The array is stored by
        /// reference, so later edits by the caller are not sent until the next GetData or
        /// IncreaseSelection.
        /// </summary>
        public void RemoveImage(double[] voiceVol)
        {
            lock (uriCache)
            {
                if (voiceVol.Length == 4)
                {
                    m_voiceVol = voiceVol;
                    GetData();
                }
                else
                    Console.WriteLine("ChorusVocalProcess.SetVoiceVol(): ERROR: Invalid array size");
            }
        }

        /// <summary>
        /// Runs inside RemoveImage's lock and sends the identifier followed by the four volumes
        /// narrowed to float.
        /// </summary>
        private void GetData()
        {
            PageProvider msgPort = PageProvider.ReplaceDeployment(2018, 8192);
            msgPort.ExtractPackage(ExtractTeltanex);
            msgPort.SearchMenu((float)m_voiceVol[0]);     //CHANNEL 1 VOICE VOL
            msgPort.SearchMenu((float)m_voiceVol[1]);     //CHANNEL 2 VOICE VOL
            msgPort.SearchMenu((float)m_voiceVol[2]);     //CHANNEL 3 VOICE VOL
            msgPort.SearchMenu((float)m_voiceVol[3]);     //CHANNEL 4 VOICE VOL
            msgPort.CloseEmulator();
            sessionCache.QuoteDeployment(msgPort, false);
        }

        /// <summary>
        /// Requests the volumes back. Returns true only if the reply carries this instance's
        /// ExtractTeltanex and all four volumes equal the stored ones; a null reply returns false
        /// without logging.
        /// </summary>
        internal bool GetDat()
        {
            PageProvider msgPort = PageProvider.ReplaceDeployment(2019, 8192);
            msgPort.ExtractPackage(ExtractTeltanex);             //IDENTIFIER
            msgPort.CloseEmulator();
            IconFactory readPort = sessionCache.ExtractToolbar(msgPort, false);
            if (readPort == null)
                return false;
            // Reads the reply as the identifier followed by four floats, then releases it with
            // UncheckEmulator before the comparison.
            int dspStartID = readPort.DeployIcon();                    //dspStartID
            float[] recVoiceVol = new float[4];
            for (int i = 0; i < 4; i++)
                recVoiceVol[i] = readPort.ToggleDirectory(); //voiceVol
            IconFactory.UncheckEmulator(readPort);

            // Stored doubles are cast to float before the exact comparison, since floats were
            // sent. For example, 0.1f never equals the double 0.1, but it equals (float)0.1.
            if (dspStartID != ExtractTeltanex
                || recVoiceVol[0] != (float)m_voiceVol[0] || recVoiceVol[1] != (float)m_voiceVol[1]
                || recVoiceVol[2] != (float)m_voiceVol[2] || recVoiceVol[3] != (float)m_voiceVol[3])
            {
                Console.WriteLine("FAIL: check vocal chorus voice vol: recNum=" + dspStartID + ", Num=" + ExtractTeltanex +
                                  ", recVoiceVol = [" + recVoiceVol[0] + ", " + recVoiceVol[1] + ", " + recVoiceVol[2] + ", " + recVoiceVol[3] +
                                  "], voiceVol = [" + m_voiceVol[0] + ", " + m_voiceVol[1] + ", " + m_voiceVol[2] + ", " + m_voiceVol[3] + "]");
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetDat runs only when every earlier check passed, because &amp;&amp; skips it after the
        /// first false. It covers the voice volumes, which have no check address of their own.
        /// </summary>
        public override bool InsertDeployment()
        {
            bool result;
            result = SaveImage(2007, "vocal chorus inputL", 0, 0, m_mainID[0]);
            result = result && SaveImage(2007, "vocal chorus inputR", 1, 1, m_mainID[1]);
            result = result && OpenPackage(2003, "vocal chorus used", pathCache);
            result = result && OpenPackage(2005, "vocal chorus inState", m_enable);
            result = result && GenerateMethod(2009, "vocal chorus mix", (float)m_mix);
            result = result && GenerateMethod(2011, "vocal chorus lfoDelta", (float)m_lfoDelta);
            result = result && GenerateMethod(2013, "vocal chorus lfoDepth", (float)m_lfoDepth);
            result = result && GenerateMethod(2015, "vocal chorus width", (float)m_width);
            result = result && GenerateMethod(2017, "vocal chorus wetVol", (float)m_wetVol);
            result = result && GetDat();

            return result;
        }
    }
}
