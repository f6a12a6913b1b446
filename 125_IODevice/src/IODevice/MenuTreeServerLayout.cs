/*
 * Concrete resolver that builds one menu context per I/O channel. BuildAddin creates m_ioCount Io
 * objects, numbered 1 to m_ioCount, from the profile's slot and style. Each Io gets
 * m_componentCount Component objects, numbered from 1 and labelled with their number in invariant
 * culture. Every Io and Component receives the shared Signals and the current unit id.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IODevice
{
    public sealed class MenuTreeServerLayout : ClientResolverServerLayout
    {
        /// <summary>
        /// Default unit id, kept until activeFontAndsyncObjectCache is set.
        /// </summary>
        public const uint sessionAvailable = 1;
        readonly ushort m_ioCount;

        readonly Signals m_signals;

        readonly ushort m_componentCount;

        uint m_unitId = sessionAvailable;

        public MenuTreeServerLayout(ushort ioCount, Signals signals, ushort componentCount)
        {
            m_ioCount = ioCount;
            m_signals = signals;
            m_componentCount = componentCount;
        }

        public uint activeFontAndsyncObjectCache
        {
            get
            {
                return m_unitId;
            }

            set
            {
                m_unitId = value;
            }
        }

        public override MenuContextServerLayout[] BuildAddin(IoFamilyProfile profile)
        {
            // Example: ioCount 2 and componentCount 3 give two contexts, each with components "1",
            // "2" and "3"; a count of 0 yields an empty array. The unit id is read while the
            // objects are created, so a later change does not affect arrays already built.
            return Enumerable.Range(1, m_ioCount).Select(index => new Io
                                                                (
                                                                    profile.Slot,
                                                                    (ushort)index,
                                                                    profile.IoStyle,
                                                                    m_signals,
                                                                    activeFontAndsyncObjectCache
                                                                )
                                                        ).Select(CreateContext).ToArray();
        }
        
        Component[] CreateComponents(Io io)
        {
            return Enumerable.Range(1, m_componentCount).Select(index => new Component(io, (ushort)index, index.ToString(System.Globalization.CultureInfo.InvariantCulture), m_signals, activeFontAndsyncObjectCache)).ToArray();
        }

        MenuContextServerLayout CreateContext(Io io)
        {
            return new MenuContextServerLayout(io, CreateComponents(io));
        }
    }
}
