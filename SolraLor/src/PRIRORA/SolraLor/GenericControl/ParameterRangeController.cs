using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Controls the parameters of one range (e.g. one device slot, or one channel number of it):
    /// each parameter name gets one controller, built by the <see cref="Profiler"/> with its
    /// function id from the range's factory, and kept when its parameter is disconnected, so the
    /// parameter of the same name connected next (e.g. of the next device in the slot) is shown on
    /// the same function.
    /// </summary>
    public sealed class ParameterRangeController
    {
        private readonly object m_syncRoot = new object();
        private readonly FunctionIdFactory m_functionIdFactory;
        private readonly Dictionary<string, ParameterController> m_controllers = new Dictionary<string, ParameterController>();

        public ParameterRangeController(FunctionIdFactory functionIdFactory)
        {
            PriroraAssert.Assert(functionIdFactory != null);

            m_functionIdFactory = functionIdFactory;
        }

        /// <summary>
        /// Attaches the parameters of a domain (a device's host, a channel's domain) to their
        /// controllers, with control. Parameters that no factory controls, or that are not of the
        /// type their name's controller controls, stay unattached.
        /// </summary>
        public void ConnectParameters(Domain netDomain, IEnumerable<Parameter> parameters)
        {
            PriroraAssert.Assert(netDomain != null);

            lock (m_syncRoot)
            {
                foreach (var parameter in parameters)
                {
                    if (parameter == null)
                    {
                        continue;
                    }

                    ParameterController controller;
                    if (!m_controllers.TryGetValue(parameter.Name, out controller))
                    {
                        controller = Profiler.Instance.BuildParameterController(parameter, m_functionIdFactory.BuildFunctionId(parameter.Name));
                        if (controller == null)
                        {
                            continue;
                        }

                        m_controllers.Add(parameter.Name, controller);
                    }

                    if (controller.Controls(parameter))
                    {
                        parameter.Attach(controller, ControlLevel.Control);
                    }
                }
            }
        }

        public void DisconnectParameters(IEnumerable<Parameter> parameters)
        {
            lock (m_syncRoot)
            {
                foreach (var parameter in parameters)
                {
                    ParameterController controller;
                    if (parameter != null && m_controllers.TryGetValue(parameter.Name, out controller))
                    {
                        parameter.Detach(controller);
                    }
                }
            }
        }

        /// <summary>
        /// The controller the parameter is attached to, or null.
        /// </summary>
        public ParameterController GetParameterControllerForParameter(Parameter parameter)
        {
            lock (m_syncRoot)
            {
                ParameterController controller;
                if (parameter != null && m_controllers.TryGetValue(parameter.Name, out controller) && controller.Parameter == parameter)
                {
                    return controller;
                }

                return null;
            }
        }
    }
}
