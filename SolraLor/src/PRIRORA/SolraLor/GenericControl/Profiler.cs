using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.Construction;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Knows which controller each type of parameter gets: the parameter controller factories,
    /// the on/off one first and the ones the program registers after it.
    /// </summary>
    public sealed class Profiler
    {
        private static readonly Lazy<Profiler> s_instance = new Lazy<Profiler>(() => new Profiler());

        private readonly object m_syncRoot = new object();
        private readonly List<ParameterControllerFactory> m_factories = new List<ParameterControllerFactory>();

        private Profiler()
        {
            RegisterParameterControllerFactories(new BoolParameterControllerFactory());
        }

        public static Profiler Instance
        {
            get { return s_instance.Value; }
        }

        public void RegisterParameterControllerFactories(params ParameterControllerFactory[] factories)
        {
            lock (m_syncRoot)
            {
                m_factories.AddRange(factories);
            }
        }

        /// <summary>
        /// The controller of the parameter, with its function of the id given, from the factory
        /// registered last that controls the parameter's type; null when none does.
        /// </summary>
        public ParameterController BuildParameterController(Parameter parameter, FunctionId functionId)
        {
            ParameterControllerFactory factory = null;

            lock (m_syncRoot)
            {
                for (var i = m_factories.Count - 1; i >= 0 && factory == null; i--)
                {
                    if (m_factories[i].Controls(parameter))
                    {
                        factory = m_factories[i];
                    }
                }
            }

            return factory == null ? null : factory.Create(functionId);
        }
    }
}
