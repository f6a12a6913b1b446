/*
 * A read-only LED function that starts steady on and, when lifetime management signals the start
 * of shutdown, sends a red flash to its displays.
 */
#region using Directives

using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion using Directives

namespace PRIRORA.RalneRen.Platform.PowerStatus
{
    public class PowerStatusAssignerFunction : ReadonlyLedAssignerFunction
    {
        /// <summary>
        /// Static because the base constructor call uses it, and an instance field cannot be
        /// referenced in a constructor initializer.
        /// </summary>
        static readonly LedValueEventArgs m_On = LedValueEventArgs.On;
        readonly LedValueEventArgs m_Flash = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Red, LedColourType.NotSet);
        public PowerStatusAssignerFunction(string name, AssignerRegularity regularity, int regular, int index) : base(name, regularity, regular, index, m_On, null, LedColourType.NotSet)
        {
            LifetimeManagement.OnBeginShutDown += ShutDownStarting;
        }

        void ShutDownStarting(object sender, EventArgs e)
        {
            SendToDisplays(m_Flash);
        }
    }

}
