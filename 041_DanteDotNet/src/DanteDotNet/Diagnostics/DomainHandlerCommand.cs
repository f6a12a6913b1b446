/*
 * Defines four console commands that drive the domain handler: starting discovery of a DDM,
 * stopping discovery, setting a manual DDM host and port, and choosing the current domain. Each
 * command builds a request object whose Callback writes out the completed request and whether it
 * succeeded. It then passes the request to the matching Request method on DanteAPI.DomainHandler.
 * When an argument is missing or invalid, the command ends silently, with no request sent and
 * nothing printed.
 */
using System;

using SolteRen;
using SolteRen.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class StartCommand : Command
    {
        public StartCommand()
        {
        }

        public override Cmd Cmd =>
            new Cmd("STArtDiscovery", "Start automatic discovery of DDM",
                    AttachCommand);

        /// <summary>
        /// The handler is taken from DanteAPI each time the command runs rather than being stored.
        /// </summary>
        private void AttachCommand()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            // The outcome is reported only through this callback. It prints the completed request
            // in its string form, followed by succeeded or failed according to WasSuccessful.
            var request = new DomainHandlerRequest
                          {
                              Callback = completed => Console.WriteLine("Request ({0}) {1}", completed,
                                                                        completed.WasSuccessful ? "succeeded" : "failed")
                          };
            domainHandler.RequestStartDiscovery(request);
        }
    }


    internal sealed class StopCommand : Command
    {
        public StopCommand()
        {
        }

        public override Cmd Cmd => new Cmd("STOpDiscovery", "Stop automatic discovery of DDM",
                                           AttachCommand);

        private void AttachCommand()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            // Uses the same reporting callback as the start command; only the handler method
            // differs.
            var request = new DomainHandlerRequest
                          {
                              Callback = completed => Console.WriteLine("Request ({0}) {1}", completed,
                                                                        completed.WasSuccessful ? "succeeded" : "failed")
                          };
            domainHandler.RequestStopDiscovery(request);
        }
    }


    internal sealed class SetDdmManuallyCommand : Command
    {
        public SetDdmManuallyCommand()
        {
        }

        /// <summary>
        /// The Cmd is built again on each read. It declares two mandatory arguments whose names
        /// must match the lookups in AttachCommand.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                var set = new Cmd("SetManualDdm",
                                  "Manually configures a Domain Manager connection, bypassing discovery.",
                                  AttachCommand,
                                  new MandatoryArgument("HostnameOrIpAddress",
                                                        "Hostname or IP address to connect to"),
                                  new MandatoryArgument("Port", "Port to connect to"));
                return set;
            }
        }

        /// <summary>
        /// Both arguments must be present and valid before any request is made.
        /// </summary>
        private void AttachCommand(UserArgumentValues values)
        {
            if (!values.GetValueForArgument("HostnameOrIpAddress", out string hostname))
                return;

            // The port must parse as an unsigned 32-bit number no greater than 65535. For example,
            // 8000 passes, while 70000 or a non-numeric value ends the command without output.
            if (!values.GetUInt32ValueForArgument("Port", out uint port) || port > ushort.MaxValue)
                return;

            DomainHandler domainHandler = DanteAPI.DomainHandler;
            // The port is parsed as a 32-bit value and cast to ushort; values above 65535 have
            // already ended the command above.
            var request = new SetManualDdmRequest(hostname, (ushort)port)
                          {
                              Callback = completed => Console.WriteLine("Request ({0}) {1}", completed,
                                                                        completed.WasSuccessful ? "succeeded" : "failed")
                          };
            domainHandler.RequestSetManualDdm(request);
        }
    }


    internal sealed class SetDomainCommand : Command
    {
        public SetDomainCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                var set = new Cmd("SetCurrentDomain", "Sets the current domain",
                                  AttachCommand,
                                  new MandatoryArgument("Name", "Name of the domain to make current"));
                return set;
            }
        }

        /// <summary>
        /// The name decides which of two request forms is used; both forms use the same reporting
        /// callback.
        /// </summary>
        private void AttachCommand(UserArgumentValues values)
        {
            if (!values.GetValueForArgument("Name", out string name))
                return;

            // A name recognised as the ad hoc domain is sent as the fixed DanteDomainUuid.AdHoc
            // identifier rather than as text.
            if (AdHocDomainExtensions.IsAdHocDomainName(name))
            {
                DomainHandler domainHandler = DanteAPI.DomainHandler;
                var request = new SetCurrentDomainRequest(DanteDomainUuid.AdHoc)
                              {
                                  Callback = completed => Console.WriteLine("Request ({0}) {1}", completed,
                                                                            completed.WasSuccessful ? "succeeded" : "failed")
                              };
                domainHandler.RequestSetCurrentDomain(request);
            }
            else
            {
                DomainHandler domainHandler = DanteAPI.DomainHandler;
                // Any other name is passed on exactly as typed; this command does not check that
                // such a domain exists.
                var request = new SetCurrentDomainRequest(name)
                              {
                                  Callback = completed => Console.WriteLine("Request ({0}) {1}", completed,
                                                                            completed.WasSuccessful ? "succeeded" : "failed")
                              };
                domainHandler.RequestSetCurrentDomain(request);
            }
        }
    }
}
