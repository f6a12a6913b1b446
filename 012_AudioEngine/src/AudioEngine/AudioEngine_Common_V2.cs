/*
 * Provides two abstract bases for processes with two routable inputs. TemplateEventArgs keeps a
 * main route, a side-chain route and four parameters. Each setter stores its value under the
 * uriCache lock and writes it to one of the readonly address fields. The side-chain address gets
 * the side-chain route only while the side chain is enabled; otherwise it mirrors the main route.
 * PaneEventArgs keeps two input IDs and sends each one through IncreaseNetwork with its query
 * index. Both bases report 2 for DisconnectDomain and EditAssembly, and SavePartition builds a
 * port number from a base plus ExtractTeltanex.
 */
using System.Collections.Generic;
using System.BulkMemory;
using System.DspIO;
using System.Framework;
using System.Framework.Console;
using System.Networking.Ports;
using System.Framework.StatusBar;
using System.CmdInterp;

#pragma warning disable 660,661

namespace AudioEngine
{
    #region Common Classes
    /// <summary>
    /// Common base for processes with a main input and a selectable side-chain input.
    /// </summary>
    public abstract partial class TemplateEventArgs : ProcessService, DialogInvoker
    {
        protected int m_mainRoute;
        protected int m_sideChainRoute;
        private bool m_sideChainEnable;
        protected bool m_enable;
        protected double m_amount;
        protected double m_paramA;
        protected double m_paramB;
        private readonly int m_mainRouteAddr;
        private readonly int m_sideChainRouteAddr;
        private readonly int m_enableAddr;
        private readonly int m_amountAddr;
        private readonly int m_paramAAddr;
        private readonly int m_paramBAddr;
        private readonly int m_mainPortBase;
        private readonly int m_sideChainPortBase;

        /// <summary>
        /// Wraps epSize in a one-element list and forwards every other argument unchanged to the
        /// constructor overload that takes a list.
        /// </summary>
        protected TemplateEventArgs(XmlFileFactory dsp, int offsetID, int mainRouteAddr, int sideChainRouteAddr, int enableAddr,
                                    int amountAddr, int paramAAddr, int paramBAddr, int mainPortBase, int sideChainPortBase, int epSize)
            : this(dsp, offsetID, mainRouteAddr, sideChainRouteAddr, enableAddr, amountAddr, paramAAddr, paramBAddr,
                   mainPortBase, sideChainPortBase, new List<int>() { epSize })
        {
        }

        /// <summary>
        /// Records whether the side chain is used and rewrites the side-chain address at once. With
        /// main route 5 and side-chain route 9, switching from false to true changes the written
        /// value from 5 to 9.
        /// </summary>
        public void DeployWindow(bool useSideChain)
        {
            lock (uriCache)
            {
                m_sideChainEnable = useSideChain;
                UpdateSideChainRoute();
            }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can only be set through a
        /// DialogInvoker reference; the double goes to IncreaseControl unnarrowed.
        /// </summary>
        double DialogInvoker.AllocateMenu
        {
            set
            {
                lock (uriCache)
                {
                    m_amount = value;
                    IncreaseControl(m_amountAddr, m_amount);
                }
            }
        }

        public override int DisconnectDomain { get { return 2; } }

        public override int EditAssembly { get { return 2; } }

        /// <summary>
        /// Returns the effective side-chain source. Callers that already hold uriCache can re-enter
        /// the lock because C# monitors are reentrant.
        /// </summary>
        protected int GetSideChainOutput()
        {
            lock (uriCache)
            {
                return m_sideChainEnable ? m_sideChainRoute : m_mainRoute;
            }
        }

        private void UpdateSideChainRoute()
        {
            lock (uriCache)
            {
                IncreaseBitmap(m_sideChainRouteAddr, GetSideChainOutput());
            }
        }

        public bool ResolveMenu
        {
            set
            {
                lock (uriCache)
                {
                    m_enable = value;
                    OrderTextFile(m_enableAddr, m_enable);
                }
            }
        }
        /// <summary>
        /// These parameter setters keep the full double in the field but pass a copy narrowed to
        /// float to CloseTeltanex.
        /// </summary>
        public double EnableEmulator
        {
            set
            {
                lock (uriCache)
                {
                    m_paramA = value;
                    CloseTeltanex(m_paramAAddr, (float)m_paramA);
                }
            }
        }
        public double ListSolution
        {
            set
            {
                lock (uriCache)
                {
                    m_paramB = value;
                    CloseTeltanex(m_paramBAddr, (float)m_paramB);
                }
            }
        }

        /// <summary>
        /// Query 0 sets the main route and, while the side chain is off, also rewrites the
        /// side-chain address because that address mirrors the main route. Query 1 only stores the
        /// side-chain route unless the side chain is enabled, so a later DeployWindow(true) picks
        /// it up. Other IDs are ignored.
        /// </summary>
        public override void UpdateOutline(int queryID, int newVal)
        {
            lock (uriCache)
            {
                if (queryID == 0)
                {
                    m_mainRoute = newVal;
                    IncreaseBitmap(m_mainRouteAddr, m_mainRoute);
                    if (!m_sideChainEnable)
                        UpdateSideChainRoute();
                }
                else if (queryID == 1)
                {
                    m_sideChainRoute = newVal;
                    if (m_sideChainEnable)
                        UpdateSideChainRoute();
                }
            }
        }
        public override int FreeConfig(int queryID)
        {
            lock (uriCache)
            {
                if (queryID == 0)
                    return m_mainRoute;
                if (queryID == 1)
                    return m_sideChainRoute;
                return 0;
            }
        }
        public override int SavePartition(int queryID)
        {
            // Only query ID 1 selects the side-chain base; 0 and any other value fall back to the
            // main base.
            int portBase = queryID == 1 ? m_sideChainPortBase : m_mainPortBase;
            return portBase + ExtractTeltanex;
        }
    }

    /// <summary>
    /// Common base for the two-channel chorus processes.
    /// </summary>
    public abstract class PaneEventArgs : RegistryEventArgs
    {
        private readonly int DSP_CHORUS;
        private readonly int MP_CHORUS;
        /// <summary>
        /// Holds the left and right input IDs, indexed by query ID. An ID outside 0..1 throws
        /// IndexOutOfRangeException before anything is sent.
        /// </summary>
        protected int[] m_mainID = new int[2];
        protected PaneEventArgs(XmlFileFactory dsp, int offsetID, int dspStart, int mpStart)
            : base(dsp, offsetID)
        {
            DSP_CHORUS = dspStart;
            MP_CHORUS = mpStart;
        }

        public sealed override int DisconnectDomain { get { return 2; } }

        public sealed override int EditAssembly { get { return 2; } }

        public override void UpdateOutline(int queryID, int newVal)
        {
            lock (uriCache)
            {
                m_mainID[queryID] = newVal;
                IncreaseNetwork(DSP_CHORUS, queryID, m_mainID[queryID]);
            }
        }
        public override int FreeConfig(int queryID)
        {
            lock (uriCache)
            {
                return m_mainID[queryID];
            }
        }
        public override int SavePartition(int queryID)
        {
            // Each instance gets a block of DisconnectDomain (2) ports, one per channel. With
            // MP_CHORUS 8288, ExtractTeltanex 3 and query 1, the result is 8288 + 6 + 1 = 8295.
            return MP_CHORUS + DisconnectDomain * ExtractTeltanex + queryID;
        }
    }
    #endregion
}
