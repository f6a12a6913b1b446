/*
 * Links remote clients, each known by a client identifier, to properties and parameterless methods
 * of a WPF root view model. One PropertyWrapper per property path binds a dependency property to
 * the view model; its change callback wraps each new value for protobuf and sends it over the
 * AsyncServerSocket to the clients on that path, while incoming data flows back through
 * SetPropertyValue into the binding. One MethodWrapper per method path binds to the owning object
 * and invokes the method by reflection. A 40 ms dispatcher timer runs update delegates for paths
 * that currently have clients.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.Utils.Prirora.Laws;

namespace PRIRORA.TabletBridge
{
    /// <summary>
    /// Must be constructed while Application.Current exists, because the refresh timer and wrapper
    /// creation use its dispatcher; RootViewModel must be set before any registration, since new
    /// wrappers bind to it.
    /// </summary>
    public class ViewModelBridge
    {
        #region Fields

        private readonly AsyncServerSocket m_serverInstance;
        /// <summary>
        /// Guarded by m_cleanLock; true while CleanUpRegistrations is running, so an overlapping
        /// call does nothing.
        /// </summary>
        private bool m_cleaning;
        private readonly DispatcherTimer m_refreshTimer;
        #endregion

        #region Properties

        internal BaseRootViewModel RootViewModel { get; set; }
        #endregion

        #region variables for UDP updates

        /// <summary>
        /// Every update delegate ever registered, keyed by property path; nothing here removes
        /// entries. m_activeUdpUpaters holds only paths that currently have client registrations,
        /// each with a reference count, and is what the timer runs. Both are guarded by
        /// m_updaterLock.
        /// </summary>
        protected readonly Dictionary<string, UdpUpdate> m_allUdpUpdaters = new Dictionary<string, UdpUpdate>();
        protected readonly Dictionary<string, UdpUpdateData> m_activeUdpUpaters = new Dictionary<string, UdpUpdateData>();

        public delegate void UdpUpdate();

        /// <summary>
        /// Pairs an update delegate with the number of client registrations that need it; the count
        /// starts at one because an entry is only created when the first registration activates its
        /// path.
        /// </summary>
        protected class UdpUpdateData
        {
            public UdpUpdate UpdateCall { get; }
            private int m_refCount;

            public UdpUpdateData(UdpUpdate funcDelegate)
            {
                UpdateCall = funcDelegate;
                m_refCount = 0;
                Incr();
            }

            public void Incr() => m_refCount++;

            public void Decr()
            {
                // A count below zero would mean a deactivation with no matching activation.
                PriroraAssert.Assert(m_refCount > 0);
                m_refCount--;
            }

            public int GetNumberOfRefs() => m_refCount;

            public bool IsReferenced() => m_refCount > 0;

            public void InvokeCall() => UpdateCall();
        }
        #endregion

        #region Registrations

        /// <summary>
        /// One instance per property path, shared by all clients registered on it. It binds the
        /// private dependency property s_dp to that path on the root view model, so view-model
        /// changes arrive in DpChanged and client writes go through the binding back to the source.
        /// As a DependencyObject it is created on the application dispatcher, and its value is only
        /// set there.
        /// </summary>
        private class PropertyWrapper : DependencyObject
        {
            /// <summary>
            /// DpChanged is the change callback through which every new value is pushed out to
            /// clients.
            /// </summary>
            private static readonly DependencyProperty s_dp = DependencyProperty.Register
                ("s_dp", typeof(object), typeof(PropertyWrapper),
                new FrameworkPropertyMetadata(null, DpChanged));

            private readonly AsyncServerSocket m_serverInstance;

            private readonly object m_propertyLock = new object();
            /// <summary>
            /// Guarded by m_propertyLock; holds each registered client identifier at most once.
            /// </summary>
            private readonly List<string> m_clientIdentifiers = new List<string>();
            /// <summary>
            /// Last value sent, before any law conversion; replayed when an already registered
            /// client registers again.
            /// </summary>
            private object m_lastValue;
            private readonly bool m_sendAsUdp;
            private readonly BindingExpressionBase m_bindingExpressionBase;

            public string TargetPropertyPath { get; }

            /// <summary>
            /// The client is registered before the binding is set, so a non-null value that the
            /// binding delivers on attach can already go to it through DpChanged.
            /// </summary>
            internal PropertyWrapper(BaseRootViewModel rootVm, string targetProperty, BindingMode mode, AsyncServerSocket serverInst, string clientIdentifier, bool sendAsUdp = false)
            {
                m_serverInstance = serverInst;
                m_sendAsUdp = sendAsUdp;

                TargetPropertyPath = targetProperty;
                RegisterForNotifications(clientIdentifier);

                Binding b = new Binding
                {
                    Source = rootVm,
                    Path = new PropertyPath(targetProperty),
                    Mode = mode,
                    IsAsync = false,
                };
                m_bindingExpressionBase = BindingOperations.SetBinding(this, s_dp, b);
            }

            internal void RegisterForNotifications(string clientIdentifier)
            {
                lock(m_propertyLock)
                {
                    // A repeat registration from a known client gets the last value resent instead
                    // of a duplicate entry; a new client is only added to the list.
                    if(m_clientIdentifiers.Contains(clientIdentifier))
                    {
                        if(m_lastValue != null)
                        { 
                            SendValue(this, m_lastValue);
                        }
                    }
                    else
                    {
                        m_clientIdentifiers.Add(clientIdentifier);
                    }
                }
            }

            internal void DeregisterForNotifications(string clientIdentifier)
            {
                lock (m_propertyLock)
                { 
                    m_clientIdentifiers.Remove(clientIdentifier);
                }
            }

            internal void DeregisterAll()
            {
                lock (m_propertyLock)
                { 
                    m_clientIdentifiers.Clear();
                }
            }

            private object Dp
            {
                set
                {
                    // Marshals the write onto this object's dispatcher, wrapping the action with
                    // TopLevelExceptionHandling.Wrap and s_trace.
                    Dispatcher.Invoke(TopLevelExceptionHandling.Wrap(new Action(() =>
                    {
                        SetValue(s_dp, value);
                    }), s_trace, null));
                }
            }

            /// <summary>
            /// Runs on the dispatcher whenever s_dp changes, whether from the view model or from a
            /// client write. Unchanged and null values are not sent; a binding that is not active
            /// is logged by status and not sent; anything else goes to all registered clients.
            /// </summary>
            private static void DpChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {         
                // Compares object references, so two separately boxed equal numbers still count as
                // a change.
                if (e.NewValue == e.OldValue)     // no actual change
                {
                    return;
                }

                if (e.NewValue == null)
                {
                    return;
                }

                PropertyWrapper thisPropertyWrapper = d as PropertyWrapper;
                if (thisPropertyWrapper == null)
                {
                    return;
                }

                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(thisPropertyWrapper, s_dp);
                if (bindingExpression != null && bindingExpression.Status != BindingStatus.Active)
                {
                    // The log label is the first registered client identifier, or "Unknown path"
                    // when there is none.
                    string targetProperty = @"Unknown path";
                    if (thisPropertyWrapper.m_clientIdentifiers.Count > 0)
                    {
                        targetProperty = thisPropertyWrapper.m_clientIdentifiers[0];
                    }

                    // Statuses other than these three return without a log entry.
                    switch (bindingExpression.Status)
                    {
                        case BindingStatus.PathError:
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Binding error - source path could not be resolved - '{0}'", targetProperty);
                            break;
                        case BindingStatus.UpdateTargetError:
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Binding error - a legal value could not be obtained from the source - '{0}'", targetProperty);
                            break;
                        case BindingStatus.UpdateSourceError:
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Binding error - the value could not be sent to the source (mismatched types?)- '{0}'", targetProperty);
                            break;
                    }
                    return;
                }

                SendValue(thisPropertyWrapper, e.NewValue);
            }

            /// <summary>
            /// Converts the value to its wire form, wraps it, records the last value and sends the
            /// same wrapper to each registered client.
            /// </summary>
            private static void SendValue(PropertyWrapper thisPropertyWrapper, object newValue)
            {
                object outbound = newValue;

                // An ILaw value is not sent as it is; it is replaced by a legend string of
                // label:position pairs joined by '|'.
                ILaw law = outbound as ILaw;
                if (law != null)
                {
                    // A TempestFaderGainLaw gets a scale from INF through -50 up to 10; any other
                    // law gets 0 to 100 in steps of 10, and those labels keep the space that
                    // follows each comma.
                    string legendStr = (outbound is TempestFaderGainLaw) ? "INF,-50,-40,-30,-20,-10,-5,0,5,10" : "0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100";

                    string[] strArr = legendStr.Split(',');
                    int strSize = strArr.Length;
                    string range = "";
                    for (int i = 0; i < strSize; ++i)
                    {
                        string strValue = strArr[i];
                        // INF is emitted as position 0, with its separator written together with
                        // it.
                        if (strValue == "INF")
                        {
                            range += $"{strValue}:0|";
                        }
                        else if (double.TryParse(strValue, out double dValue) && law != null)
                        {
                            // Each label is mapped through the law and divided by 10; for example,
                            // if FunctionToControl(0) returned 750 the pair would be "0:75". A
                            // gain-law result reads "INF:0|-50:...|...|10:...", with no separator
                            // after the last pair.
                            double scaledValue = law.FunctionToControl(dValue) / 10;
                            range += strValue + ":" + scaledValue;

                            // Do not add | when last index is processed
                            if (i != strSize - 1)
                            {
                                range += "|";
                            }
                        }
                    }
                    outbound = range;
                }


                // A null wrapper means the factory has no wrapper for this type; the value is then
                // only logged and m_lastValue is left unchanged.
                IProtobufWrapper wrapper = ProtobufWrapperFactory.CreateWrapper(outbound);
                if (wrapper != null)
                {
                    // Both the message type and the last argument to SendNewMessage follow udp,
                    // which is true when the wrapper was created without sendAsUdp: the type is
                    // ViewModel then, and ViewModelBroadcast otherwise.
                    bool udp = !thisPropertyWrapper.m_sendAsUdp;
                    AsyncServerSocket.EMessageEventType msgType = udp ? AsyncServerSocket.EMessageEventType.ViewModel : AsyncServerSocket.EMessageEventType.ViewModelBroadcast;

                    lock (thisPropertyWrapper.m_propertyLock)
                    {
                        // Stores the original value, not the converted legend string, so a replay
                        // through SendValue converts it again.
                        thisPropertyWrapper.m_lastValue = newValue;

                        // The lock is held during the sends, so registration changes wait until
                        // every client has been sent the value.
                        foreach (string clientIdentifier in thisPropertyWrapper.m_clientIdentifiers.ToList())
                        {
                            thisPropertyWrapper.m_serverInstance.SendNewMessage(msgType, clientIdentifier, wrapper, udp);
                        }
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Unable to find protobuf wrapper for type '{0}'", outbound.GetType());
                }
            }

            /// <summary>
            /// Deserializes an incoming message with ProtoBuf.Serializer.Deserialize&lt;T&gt;,
            /// where T is the wrapper class the factory maps to dataType, then writes the unwrapped
            /// value into s_dp on the dispatcher. Through the binding the value reaches the view
            /// model, and if it changed, DpChanged sends it on to the registered clients. Any
            /// failure, including a cast or deserialization error, is logged and the message is
            /// dropped.
            /// </summary>
            internal void SetValue(ProtobufDataTypes dataType, System.IO.MemoryStream msgData)
            {
                try
                {
                    Type wrapperType = ProtobufWrapperFactory.GetWrapperTypeByDataType(dataType);
                    // The generic method is found by reflection because the wrapper type is only
                    // known at run time.
                    MethodInfo method = typeof(ProtoBuf.Serializer).GetMethod("Deserialize", new[] { typeof(System.IO.Stream) });
                    if (method != null)
                    {
                        MethodInfo generic = method.MakeGenericMethod(wrapperType);
                        object[] genericArgs = { msgData };

                        IProtobufWrapper res = (IProtobufWrapper)generic.Invoke(null, genericArgs);
                        Dp = res.GetValue();
                    }
                }
                catch(Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "Unable to call SetValue for type {0} - {1}", dataType, ex);
                }
            }
        }

        /// <summary>
        /// One instance per method path. The part of the path before the last dot is bound OneWay
        /// to fetch the object that owns the method; the part after it is the method name invoked
        /// on demand.
        /// </summary>
        private class MethodWrapper : DependencyObject
        {
            private static readonly DependencyProperty s_dp = DependencyProperty.Register
                ("s_dp", typeof(object), typeof(MethodWrapper),
                new FrameworkPropertyMetadata(null));

            private readonly BindingExpressionBase m_bindingExpressionBase;
            private readonly string m_methodName;

            /// <summary>
            /// Reads the bound object on the dispatcher, so InvokeMethod can be called from another
            /// thread.
            /// </summary>
            private object Dp => Dispatcher.Invoke(TopLevelExceptionHandling.Wrap(new Func<object>(() => 
            {
                return GetValue(s_dp);
            }), s_trace, null));

            public string TargetMethodPath { get; }

            /// <summary>
            /// A set, so registering the same client twice keeps a single entry.
            /// </summary>
            private readonly HashSet<string> m_clientIdentifiers = new HashSet<string>();
            private readonly object m_methodLock = new object();

            internal MethodWrapper(BaseRootViewModel rootVm, string targetMethod)
            {
                // If splitting fails, no binding is made and TargetMethodPath stays null, so a
                // later InvokeMethod logs a missing source object.
                if (SplitPath(targetMethod, out string targetPath, out m_methodName))
                {
                    Binding b = new Binding
                    {
                        Source = rootVm,
                        Path = new PropertyPath(targetPath),
                        Mode = BindingMode.OneWay,
                        IsAsync = false,
                    };

                    m_bindingExpressionBase = BindingOperations.SetBinding(this, s_dp, b);
                    TargetMethodPath = targetMethod;
                }
            }

            internal void RegisterClient(string clientIdentifier)
            {
                lock (m_methodLock)
                {
                    m_clientIdentifiers.Add(clientIdentifier);
                }
            }

            internal void DeregisterClient(string clientIdentifier)
            {
                lock (m_methodLock)
                {
                    m_clientIdentifiers.Remove(clientIdentifier);
                }
            }

            internal void DeregisterAll()
            {
                lock (m_methodLock)
                {
                    m_clientIdentifiers.Clear();
                }
            }

            public bool HasClientsRegistered
            {
                get
                {
                    lock (m_methodLock)
                    {
                        return m_clientIdentifiers.Count > 0;
                    }
                }
            }

            /// <summary>
            /// "Transport.Play" yields object path "Transport" and method "Play"; "Play", with no
            /// dot, yields an empty object path. A null input throws inside the try, is logged, and
            /// returns false with both outputs empty.
            /// </summary>
            private static bool SplitPath(string targetMethod, out string objectPath, out string methodName)
            {
                bool result = false;
                string localObjPath = string.Empty;
                string localMethodName = string.Empty;
                try
                {
                    int dotIndex = targetMethod.LastIndexOf('.');
                    if (dotIndex >= 0)                               // maybe no object
                    {
                        localObjPath = targetMethod.Substring(0, dotIndex);
                        localMethodName = targetMethod.Substring(dotIndex + 1);
                    }
                    else
                    {
                        localMethodName = targetMethod;
                    }
                    result = true;
                }
                catch(Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Exception splitting method name: {0}", e);
                }
                finally
                {
                    objectPath = localObjPath;
                    methodName = localMethodName;
                }

                return result;
            }

            internal void InvokeMethod()
            {
                object targetObj = Dp;
                if (targetObj == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Source object not found for {0}", TargetMethodPath);
                    return;
                }

                // Type.GetMethod by name finds only public methods and throws
                // AmbiguousMatchException for an overloaded name; no arguments are passed, so the
                // method must take none. It runs on the caller's thread, not on the dispatcher.
                MethodInfo method = targetObj.GetType().GetMethod(m_methodName);
                if (method == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Method not found for {0} {1}", TargetMethodPath, targetObj);
                    return;
                }

                method.Invoke(targetObj, null);
            }
        }
        #endregion

        #region Lookup Collections

        /// <summary>
        /// Each client identifier maps to the single wrapper it is registered on, and each target
        /// path maps to the one wrapper shared by its clients; a wrapper is listed once under its
        /// path and once under each of its clients.
        /// </summary>
        private readonly Dictionary<string, MethodWrapper> m_methodWrappersByClientIdentifier = new Dictionary<string, MethodWrapper>();
        private readonly Dictionary<string, MethodWrapper> m_methodWrappersByTarget = new Dictionary<string, MethodWrapper>();

        private readonly Dictionary<string, PropertyWrapper> m_propertyWrappersByClientIdentifier = new Dictionary<string, PropertyWrapper>();
        private readonly Dictionary<string, PropertyWrapper> m_propertyWrappersByTarget = new Dictionary<string, PropertyWrapper>();
        #endregion

        /// <summary>
        /// Shared by the nested wrapper classes for all logging.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ViewModelBridge", SourceLevels.All);
        private readonly object m_cleanLock = new object();
        private readonly object m_updaterLock = new object();

        public ViewModelBridge(AsyncServerSocket serverInst)
        {
            m_serverInstance = serverInst;

            //Timer to refresh values on a tick
            if(m_refreshTimer == null)
            {
                // Ticks every 40 ms, about 25 times a second, at Background priority on the
                // application dispatcher, so the update delegates run on the UI thread.
                m_refreshTimer = new DispatcherTimer(DispatcherPriority.Background, System.Windows.Application.Current.Dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(40d),
                    IsEnabled=true
                };
                m_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Runs every active update delegate under m_updaterLock over a snapshot, so a change to
        /// the active set during a call does not break the enumeration.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            lock (m_updaterLock)
            {
                foreach (var kvp in m_activeUdpUpaters.ToList())
                {
                    kvp.Value.InvokeCall();                    
                }
            }
        }

        public AsyncServerSocket GetAsyncServer()
        {
            return m_serverInstance;
        }

        public string GetSupportedFeaturesAsString()
        {
            return RootViewModel.GetSupportedFeaturesAsString();
        }

        /// <summary>
        /// Drops every client registration and empties all four lookup tables. The flag check under
        /// m_cleanLock makes an overlapping call return at once without cleaning; the dictionaries
        /// themselves are walked outside that lock.
        /// </summary>
        public void CleanUpRegistrations()
        {
            bool clean = false;
            lock (m_cleanLock)
            {
                if(m_cleaning == false)
                {
                    m_cleaning = true;
                    clean = m_cleaning;
                }
            }

            if (clean)
            {
                foreach (MethodWrapper pw in m_methodWrappersByClientIdentifier.Values.ToList())
                {
                    pw.DeregisterAll();
                }
                m_methodWrappersByClientIdentifier.Clear();

                foreach (MethodWrapper pw in m_methodWrappersByTarget.Values.ToList())
                {
                    pw.DeregisterAll();
                }
                m_methodWrappersByTarget.Clear();

                foreach (PropertyWrapper pw in m_propertyWrappersByClientIdentifier.Values.ToList())
                {
                    pw.DeregisterAll();
                }
                m_propertyWrappersByClientIdentifier.Clear();

                foreach (PropertyWrapper pw in m_propertyWrappersByTarget.Values.ToList())
                {
                    // Removes the path's updater outright, whatever its reference count, because
                    // all of its clients are being dropped.
                    DeactivateValueUpdater(pw.TargetPropertyPath);
                    pw.DeregisterAll();
                }
                m_propertyWrappersByTarget.Clear();
            }

            // Only the call that set the flag clears it.
            lock (m_cleanLock)
            {
                if (clean)
                {
                    m_cleaning = false;
                }
            }
        }

        /// <summary>
        /// Counts client registrations, not distinct paths, so two clients on one path print that
        /// path twice.
        /// </summary>
        public void PrintRegistrations()
        {
            Console.WriteLine("There are currently {0} registered properties in this View Model Bridge", m_propertyWrappersByClientIdentifier.Count);
            Console.WriteLine("~~~");

            int currentCount = 0;
            foreach (var pair in m_propertyWrappersByClientIdentifier)
            {
                currentCount++;
                Console.WriteLine("{0} - {1}", currentCount, pair.Value.TargetPropertyPath);
            }
        }

        public void PrintUdpUpdatorInfo()
        {
            lock (m_updaterLock)
            {
                Console.WriteLine("There are currently {0} registered udp updator reliant properties in this View Model Bridge", m_activeUdpUpaters.Count);
                Console.WriteLine("~~~");

                foreach (var pair in m_activeUdpUpaters)
                {
                    Console.WriteLine("{1} - {0} things call {2}", pair.Value.GetNumberOfRefs(), pair.Key , pair.Value.UpdateCall);
                }
            }
        }

        #region Method

        /// <summary>
        /// Moves a client to a method path. Its previous registration is dropped first, and the old
        /// wrapper leaves the path table once no client remains on it; the wrapper for the new path
        /// is then reused or created.
        /// </summary>
        public void RegisterAsInvoker(string clientIdentifier, string targetMethodPath)
        {
            if (m_methodWrappersByClientIdentifier.TryGetValue(clientIdentifier, out MethodWrapper mew))
            {
                mew.DeregisterClient(clientIdentifier);
                m_methodWrappersByClientIdentifier.Remove(clientIdentifier);

                if(!mew.HasClientsRegistered)
                {
                    m_methodWrappersByTarget.Remove(mew.TargetMethodPath);
                }
            }

            if (!m_methodWrappersByTarget.TryGetValue(targetMethodPath, out MethodWrapper newMethodWrapper))
            {
                // Created through the dispatcher because a DependencyObject belongs to the thread
                // that creates it; the assignment inside the lambda sets newMethodWrapper before
                // Add runs.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    return newMethodWrapper = new MethodWrapper(RootViewModel, targetMethodPath);
                });
                m_methodWrappersByTarget.Add(targetMethodPath, newMethodWrapper);
            }
            newMethodWrapper.RegisterClient(clientIdentifier);
            // Add cannot collide here, since any earlier entry for this client was removed above.
            m_methodWrappersByClientIdentifier.Add(clientIdentifier, newMethodWrapper);
        }

        /// <summary>
        /// Unknown identifiers are logged and ignored.
        /// </summary>
        public void InvokeMethod(string clientIdentifier)
        {
            if (m_methodWrappersByClientIdentifier.TryGetValue(clientIdentifier, out MethodWrapper mew))
            {
                mew.InvokeMethod();
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "{0} {1}", "Unable to invoke method for identifier", clientIdentifier);
            }
        }
        #endregion

        #region Property
        
        /// <summary>
        /// The early return is taken only when both strings are empty. A client already on this
        /// path is marked found: its wrapper resends the last value and no updater reference is
        /// added. A client on another path is moved, releasing one updater reference there. A
        /// client joining a path adds one reference to that path's updater. Exceptions, including
        /// those from a null argument, are logged.
        /// </summary>
        public void RegisterForNotifications(string clientIdentifier, string targetPropertyPath, BindingMode mode, bool sendAsUdp = false)
        {
            try
            {
                if (clientIdentifier.Length == 0 && targetPropertyPath.Length == 0)
                {
                    return;
                }

                bool found = false;
                if (m_propertyWrappersByClientIdentifier.TryGetValue(clientIdentifier, out PropertyWrapper pw))
                {
                    if(targetPropertyPath != pw.TargetPropertyPath)
                    { 
                        pw.DeregisterForNotifications(clientIdentifier);
                        m_propertyWrappersByClientIdentifier.Remove(clientIdentifier);
                        TryDeactivateValueUpdater(pw.TargetPropertyPath);
                    }
                    else
                    {
                        found = true;
                    }
                }

                if (!m_propertyWrappersByTarget.TryGetValue(targetPropertyPath, out PropertyWrapper newPropertyWrapper))
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The constructor registers the client itself, which is why only existing
                        // wrappers take the else branch; mode and sendAsUdp take effect only when
                        // a path's wrapper is first created.
                        return newPropertyWrapper = new PropertyWrapper(RootViewModel, targetPropertyPath, mode, m_serverInstance, clientIdentifier, sendAsUdp);
                    });
                    m_propertyWrappersByTarget.Add(targetPropertyPath, newPropertyWrapper);
                }
                else
                {
                    newPropertyWrapper.RegisterForNotifications(clientIdentifier);
                }

                if (!found)
                {
                    TryActivateValueUpdater(targetPropertyPath);
                    m_propertyWrappersByClientIdentifier.Add(clientIdentifier, newPropertyWrapper);
                }
            }
            catch(Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, 
                    "Problem while attempting to register for notifications with {0} | {1} - {2}", clientIdentifier, targetPropertyPath, e);
            }
        }

        /// <summary>
        /// Unknown clients are a no-op. The path's wrapper stays in m_propertyWrappersByTarget even
        /// after its last client leaves.
        /// </summary>
        public void UnregisterForNotifications(string clientIdentifier)
        {
            try
            {
                if (m_propertyWrappersByClientIdentifier.TryGetValue(clientIdentifier, out PropertyWrapper pw))
                {
                    pw.DeregisterForNotifications(clientIdentifier);
                    m_propertyWrappersByClientIdentifier.Remove(clientIdentifier);
                    TryDeactivateValueUpdater(pw.TargetPropertyPath);
                }
            }
            catch(Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Problem while attempting to unregister notifications for {0} - {1}", clientIdentifier, e);
            }
        }

        /// <summary>
        /// Values for paths that no client has registered are dropped silently; otherwise the
        /// path's wrapper deserializes and applies them.
        /// </summary>
        public void SetPropertyValue(string targetPropertyPath, ProtobufDataTypes dataType, System.IO.MemoryStream msgData)
        {
            if (!m_propertyWrappersByTarget.TryGetValue(targetPropertyPath, out PropertyWrapper pw))
            {
                return;
            }
            pw.SetValue(dataType, msgData);
        }
        
        /// <summary>
        /// Add throws on a second delegate for the same path. If a wrapper for the path already
        /// exists, the delegate is activated at once, or its count raised, instead of waiting for
        /// the next registration.
        /// </summary>
        public void RegisterUpdateDelegateForPropertyPath(string propertyPath, UdpUpdate updater)
        {
            lock (m_updaterLock)
            {
                m_allUdpUpdaters.Add(propertyPath, updater);

                if (m_propertyWrappersByTarget.TryGetValue(propertyPath, out PropertyWrapper pw))
                {
                    TryActivateValueUpdater(propertyPath); 
                }
            }
        }

        /// <summary>
        /// Counts one more client on the path: an active entry has its count raised; otherwise a
        /// new entry starting at one is made only if a delegate is registered for the path, so
        /// paths without a delegate are ignored. Two clients registering on a path that has a
        /// delegate leave its count at 2.
        /// </summary>
        private void TryActivateValueUpdater(string targetpath)
        {
            lock (m_updaterLock)
            {
                if (m_activeUdpUpaters.TryGetValue(targetpath, out UdpUpdateData oData))
                {
                    m_activeUdpUpaters[targetpath].Incr();
                    return;
                }

                if (m_allUdpUpdaters.TryGetValue(targetpath, out UdpUpdate oUpdate))
                {
                    m_activeUdpUpaters.Add(targetpath, new UdpUpdateData(oUpdate));
                }
            }
        }

        /// <summary>
        /// Lowers the count and removes the entry when it reaches zero, which stops the timer calls
        /// for that path; paths that are not active are ignored.
        /// </summary>
        private void TryDeactivateValueUpdater(string targetpath)
        {
            lock (m_updaterLock)
            {
                if (m_activeUdpUpaters.TryGetValue(targetpath, out UdpUpdateData oData))
                {
                    m_activeUdpUpaters[targetpath].Decr();
                    if (!m_activeUdpUpaters[targetpath].IsReferenced())
                    {
                        m_activeUdpUpaters.Remove(targetpath);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry whatever its count, unlike TryDeactivateValueUpdater.
        /// </summary>
        private void DeactivateValueUpdater(string targetpath)
        {
            lock (m_updaterLock)
            {
               m_activeUdpUpaters.Remove(targetpath);
            }
        }

        #endregion
    }
}
