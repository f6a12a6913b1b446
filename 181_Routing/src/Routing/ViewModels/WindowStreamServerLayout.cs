/*
 * Client-side channel for manual routing. Every IManualRoutingService call becomes a MakeRoutes
 * request sent through the assigner. Operation flags tell the server whether to create, delete or
 * delete per subject, and addresses are sent as strings. StartSession records the subject
 * collection so that later subject-scoped removals can send it along. Incoming values are not
 * interpreted here but re-raised through the propStore event, and keep-alive calls go to an owned
 * KeepAliveService.
 */
using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkUtils;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Routing;
using System;
using System.Linq;

namespace Routing.ViewModels
{
    internal sealed class WindowStreamServerLayout
        : AssignerControl
        , IManualRoutingService
        , Remote.MemoryStackServerLayout
        , IService
        , IKeepAlive
    {
        private readonly KeepAliveService keepAliveService = new KeepAliveService();

        /// <summary>
        /// Set by StartSession and read by UnmakeSubjectRoutes and UnmakeAllSubjectRoutes. It is
        /// null until a session has started, and StopSession does not clear it.
        /// </summary>
        private SubjectCollection sessionSubjects;

        public WindowStreamServerLayout(string name)
            : base(name, AssignerRegularity.Timely, AssignerRegularity.Timely.Min(), 0)
        {
        }

        public event EventHandler propStore;

        private void RaiseValueReceived(EventArgs args)
        {
            // The delegate is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a null invocation.
            EventHandler handler = propStore;

            if (handler != null)
            {
                handler.Invoke(this, args);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            RaiseValueReceived(e);
        }

        bool IService.StartSession(SubjectCollection subjects)
        {
            sessionSubjects = subjects;

            Send(new RoutingAssignerArgs.RoutingValueEventArgs
            {
                Request = RoutingAssignerArgs.RoutingRequest.StartSession,
                Subjects = subjects
            });

            return true;
        }

        void IService.StopSession()
        {
            Send(new RoutingAssignerArgs.RoutingValueEventArgs
            {
                Request = RoutingAssignerArgs.RoutingRequest.StopSession
            });
        }

        bool IService.RestartSession()
        {
            // This channel does not support restarting: it always reports false and sends nothing.
            return false;
        }

        bool IManualRoutingService.MakeRoutes(Address[] addresses, bool deleteExisting, int operationId)
        {
            // Create is always set and Delete is added when deleteExisting is true, so the server
            // receives either Create alone or Create | Delete.
            RoutingAssignerArgs.Operations operations = RoutingAssignerArgs.Operations.Create;

            if (deleteExisting)
            {
                operations |= RoutingAssignerArgs.Operations.Delete;
            }

            // Each address becomes its ToString text, and a null array throws here before anything
            // is sent.
            string[] addressTexts = addresses
                .Select(FormatAddressToMake)
                .ToArray();

            Send(new RoutingAssignerArgs.RoutingValueEventArgs
            {
                Request = RoutingAssignerArgs.RoutingRequest.MakeRoutes,
                Operations = operations,
                Addresses = addressTexts,
                OperationId = operationId
            });

            return true;
        }

        void IManualRoutingService.UnmakeRoutes(Address[] addresses)
        {
            // Removal reuses the MakeRoutes request kind and is told apart only by the DeleteAll
            // flag and the given addresses. No subjects or operation id are sent.
            Send(new RoutingAssignerArgs.RoutingValueEventArgs
            {
                Request = RoutingAssignerArgs.RoutingRequest.MakeRoutes,
                Operations = RoutingAssignerArgs.Operations.DeleteAll,
                Addresses = addresses
                    .Select(FormatAddressToUnmake)
                    .ToArray()
            });
        }

        void IManualRoutingService.UnmakeSubjectRoutes(Address[] addresses)
        {
            Send(new RoutingAssignerArgs.RoutingValueEventArgs
            {
                Request = RoutingAssignerArgs.RoutingRequest.MakeRoutes,
                Operations = RoutingAssignerArgs.Operations.DeleteWithSubject,
                Subjects = sessionSubjects,
                Addresses = addresses
                    .Select(FormatSubjectAddressToUnmake)
                    .ToArray()
            });
        }

        void IManualRoutingService.UnmakeAllSubjectRoutes()
        {
            // Sends DeleteAll with the session subjects and no addresses, the reverse of
            // UnmakeRoutes, which sends addresses and no subjects.
            Send(new RoutingAssignerArgs.RoutingValueEventArgs
            {
                Request = RoutingAssignerArgs.RoutingRequest.MakeRoutes,
                Operations = RoutingAssignerArgs.Operations.DeleteAll,
                Subjects = sessionSubjects
            });
        }

        public int KeepAliveVersion()
        {
            return keepAliveService.KeepAliveVersion();
        }

        string IKeepAlive.KeepAlive(string ipAddress)
        {
            return keepAliveService.KeepAlive(ipAddress);
        }

        public void OneWayKeepAlive(string ipAddress)
        {
            keepAliveService.KeepAlive(ipAddress);
        }

        /// <summary>
        /// All three formatters return address.ToString(), so addresses that are made and addresses
        /// that are removed share one text form.
        /// </summary>
        private static string FormatAddressToMake(Address address)
        {
            return address.ToString();
        }

        private static string FormatAddressToUnmake(Address address)
        {
            return address.ToString();
        }

        private static string FormatSubjectAddressToUnmake(Address address)
        {
            return address.ToString();
        }
    }
}
