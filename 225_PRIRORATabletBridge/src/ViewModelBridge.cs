using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using ProtoBuf;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.IO;


namespace PRIRORA.TabletBridge
{
    public class ViewModelBridge
    {
        private static readonly SeverityTraceSource s_logger = new SeverityTraceSource("ViewModelBridge", SourceLevels.All);
        private BaseRootViewModel m_rootViewModel;
        private readonly AsyncServerSocket m_asyncServerSocket;
		
		protected readonly Dictionary<string, UdpUpdateData> m_activeUdpUpaters = new Dictionary<string, UdpUpdateData>();
		protected readonly Dictionary<string, UdpUpdate>		m_allUdpUpdaters = new Dictionary<string, UdpUpdate>();

		public delegate void UdpUpdate();

        private readonly Dictionary<string, ClientMethodCallInfo> m_activeClientMethodRegs = new Dictionary<string, ClientMethodCallInfo>();
        private readonly Dictionary<string, ClientMethodCallInfo> m_activeServerMethodRegs = new Dictionary<string, ClientMethodCallInfo>();
        private readonly Dictionary<string, ClientProeprtyRegInfo> m_activeClientRegs = new Dictionary<string, ClientProeprtyRegInfo>();
        private readonly Dictionary<string, ClientProeprtyRegInfo> m_activeServerRegs = new Dictionary<string, ClientProeprtyRegInfo>();						

        private readonly object m_registrationDeregistrationLockObject = new object();
        private bool m_bBatchDeferringRegModifications;        
        private readonly object m_cachedValuesUpdateLockObject = new object();
        private readonly DispatcherTimer m_dispatcherTimer;

        #region Construction
        public ViewModelBridge(AsyncServerSocket async)
        {					
            m_asyncServerSocket = async;
            if (m_dispatcherTimer == null)
            {
                m_dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(40),
                    IsEnabled = true,
                };
                m_dispatcherTimer.Tick += OnTimerCallback;                
            }
        }
        #endregion

        internal BaseRootViewModel RootViewModel
        {
            get { return m_rootViewModel; }
            set { m_rootViewModel = value; }
        }

        private void OnTimerCallback(object sender, EventArgs e)
        {
            lock (m_cachedValuesUpdateLockObject)
            {
				foreach (var item in m_activeUdpUpaters)
				{
					item.Value.InvokeCall();
				}	
            }		
        }

		/// <summary>
		/// Get the server socket object;
		/// </summary>
		public AsyncServerSocket GetAsyncServer()
		{
			return m_asyncServerSocket;
		}

		/// <summary>
		/// The registered supported feature set, passed in when client registers.
		/// </summary>
		/// <returns></returns>
		public string GetSupportedFeaturesAsString()
		{
			return m_rootViewModel.GetSupportedFeaturesAsString();
		}

		public void CleanUpRegistrations()
		{
			bool wasBatchDeferring = false;
			lock (m_registrationDeregistrationLockObject)
			{
				if (m_bBatchDeferringRegModifications == false)
				{
					m_bBatchDeferringRegModifications = true;
					wasBatchDeferring = m_bBatchDeferringRegModifications;
				}
			}

			if (wasBatchDeferring)
			{
				//-- Remove all invokers
				foreach (var info in m_activeClientMethodRegs.Values.ToList())
				{
					info.ClearClients();
				}
				m_activeClientMethodRegs.Clear();

				foreach (var info in m_activeServerMethodRegs.Values.ToList())
				{
					info.ClearClients();
				}
				m_activeServerMethodRegs.Clear();

				//-- Remove all registrations
				foreach (var info in m_activeClientRegs.Values.ToList())
				{
					info.ClearClients();
				}
				m_activeClientRegs.Clear();

				foreach (var info in m_activeServerRegs.Values.ToList())
				{
					RemoveUdpUpdater(info.TargetPropertyPath);
					info.ClearClients();
				}
				m_activeServerRegs.Clear();
			}

			lock (m_registrationDeregistrationLockObject)
			{
				if (wasBatchDeferring)
				{
					m_bBatchDeferringRegModifications = false;
				}
			}
		}

		public void PrintRegistrations()
		{
			Console.WriteLine("There are currently {0} registered properties in this View Model Bridge", m_activeClientRegs.Count);
			Console.WriteLine("~~~");
			var count = 0;
			foreach (var item in m_activeClientRegs)
			{
				count++;
				Console.WriteLine("{0} - {1}", count, item.Value.TargetPropertyPath);
			}
		}

		public void PrintUdpUpdatorInfo()
		{
			lock (m_cachedValuesUpdateLockObject)
			{
			    Console.WriteLine(
			        "There are currently {0} registered udp updator reliant properties in this View Model Bridge",
			        m_activeUdpUpaters.Count);
			    Console.WriteLine("~~~");
			    foreach (var item in m_activeUdpUpaters)
			    {
			        Console.WriteLine("{1} - {0} things call {2}", item.Value.GetNumberOfRefs(), item.Key, item.Value.UpdateCall);
			    }
			}
		}

		/// <summary>
		/// Registers a client to invoke the method at the given path from the root view model.
		/// </summary>
		/// <param name="clientIdentifier">Unique Identifier of the client.</param>
		/// <param name="targetMethodPath">Path of the method, from the root view model.</param>
		public void RegisterAsInvoker(string clientIdentifier, string targetMethodPath)
        {            
            ClientMethodCallInfo methodCallInfo;
            if (m_activeClientMethodRegs.TryGetValue(clientIdentifier, out methodCallInfo))
            {
                //-- Dispose of this one            
                methodCallInfo.RemoveClient(clientIdentifier);
                m_activeClientMethodRegs.Remove(clientIdentifier);

                if (methodCallInfo.HasClientsRegistered == false)
                {
                    m_activeServerMethodRegs.Remove(methodCallInfo.TargetMethodPath);
                }
            }

            if (m_activeServerMethodRegs.TryGetValue(targetMethodPath, out methodCallInfo) == false)
            {
                Application.Current.Dispatcher.Invoke(() => methodCallInfo = MakeMethodCall(targetMethodPath));
                m_activeServerMethodRegs.Add(targetMethodPath, methodCallInfo);
            }

            methodCallInfo.AddClient(clientIdentifier);

            m_activeClientMethodRegs.Add(clientIdentifier, methodCallInfo);
        }

		/// <summary>
		/// Called by a method from a remote client, to invoke a method.
		/// </summary>
		/// <param name="clientIdentifier"></param>
		public void InvokeMethod(string clientIdentifier)
		{
			ClientMethodCallInfo callInfo;
			if (m_activeClientMethodRegs.TryGetValue(clientIdentifier, out callInfo) == false)
			{
				s_logger.TraceEvent(TraceEventType.Error, 0, "Unable to invoke method for identifier {0}", clientIdentifier);
				return;
			}

			callInfo.InvokeTargetMethod();
		}

		/// <summary>
		/// Registers a given client with this view model, to be notified of changes to a given property. <br />
		/// The property should be bound to an UIElements dependency property by the client. <br />
		/// The client (someone consuming data from a local property) will set up a binding window to the client UIElement based on 
		/// the supplied path parameter. <br />
		/// ie. given MainViewModel has a bool called Power. The Targetpath will be MainViewModel.Power. <br />
		/// We can then set up a binding as TwoWay, and set power from the local gui. Any changes will be propogated to here and sent 
		/// back to any waiting tablets.
		/// </summary>
		/// <param name="clientIdentifier">Unique Identifier - ideally client's address/port for logging reason</param>
		/// <param name="targetPropertyPath">Path of a currently referenced sub-property, from the GUI's Data Context root view model. As a string.</param>
		/// <param name="mode">Direction of binding. OneWay = get from view model, and send to tablet, TwoWay = send initial value from VM and full support for remote change & updates</param>
		/// <param name="sendAsUdp"></param>
        public void RegisterForNotifications(string clientIdentifier, string targetPropertyPath, BindingMode mode, bool sendAsUdp = false)
        {
            try
            {
                if (clientIdentifier.Length == 0 && targetPropertyPath.Length == 0)
                {
                    //-- Got a kind of reset over the wire.
                    return;
                }

                var wasUpdatingRegistration = false;
                ClientProeprtyRegInfo info;
                if (m_activeClientRegs.TryGetValue(clientIdentifier, out info))
                {
                    if (targetPropertyPath != info.TargetPropertyPath)
                    {                        
                        info.RemoveClient(clientIdentifier);
                        m_activeClientRegs.Remove(clientIdentifier);
                        ReleaseUdpUpdaterReference(info.TargetPropertyPath);
                    }   
                    else
                    {
                        wasUpdatingRegistration = true;
                    }
                }

                if (m_activeServerRegs.TryGetValue(targetPropertyPath, out info) == false)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        info = CreateRegistrationInfo(targetPropertyPath, mode, clientIdentifier, sendAsUdp);
                    });
                    m_activeServerRegs.Add(targetPropertyPath, info);
                }
                else
                {                    
                    info.AddClient(clientIdentifier);
                }

                if (wasUpdatingRegistration == false)
                {
                    AddUdpUpdaterReference(targetPropertyPath);
                    m_activeClientRegs.Add(clientIdentifier, info);
                }
            }
            catch (Exception ex)
            {
                s_logger.TraceEvent(TraceEventType.Error, 0, "Problem while attempting to register for notifications with {0} | {1} - {2}", clientIdentifier, targetPropertyPath, ex);
            }
        }

		/// <summary>
		/// Removes the client from the property it is registered to and releases the udp updater reference held for it.
		/// </summary>
		/// <param name="clientIdentifier">Unique Identifier - use Client Address or similar.</param>
		public void UnregisterForNotifications(string clientIdentifier)
        {
            try
            {
                ClientProeprtyRegInfo info;
                if (m_activeClientRegs.TryGetValue(clientIdentifier, out info))
                {
                    info.RemoveClient(clientIdentifier);
                    m_activeClientRegs.Remove(clientIdentifier);
                    ReleaseUdpUpdaterReference(info.TargetPropertyPath);
                }
            }
            catch (Exception ex)
            {
                s_logger.TraceEvent(TraceEventType.Error, 0, "Problem while attempting to unregister notifications for {0} - {1}", clientIdentifier, ex);
            }
        }

		/// <summary>
		/// Sets the value in memory of a cached property values. <br />
		/// This is mainly used internally in the circular UI data binding model that the tablet has set up with this ViewModel, however is public for use if needed.
		/// </summary>
		/// <param name="targetPropertyPath"></param>
		/// <param name="dataType"></param>
		/// <param name="msgData"></param>
		public void SetPropertyValue(string targetPropertyPath, ProtobufDataTypes dataType, MemoryStream msgData)
        {
            if (m_activeServerRegs.TryGetValue(targetPropertyPath, out var info) == false)
            {                
                return;
            }
            
            info.SetValueFromMessage(dataType, msgData);
        }

		public void RegisterUpdateDelegateForPropertyPath(string propertyPath, UdpUpdate updater)
		{
			lock (m_cachedValuesUpdateLockObject)
			{			
				m_allUdpUpdaters.Add(propertyPath, updater);
				//-- Hook up properties for values already registered.
                if (m_activeServerRegs.TryGetValue(propertyPath, out var info) == false)
                    return;

                AddUdpUpdaterReference(propertyPath);

			}
		}

		#region Private
		private void AddUdpUpdaterReference(string name)
		{
			lock (m_cachedValuesUpdateLockObject)
			{
			    if (m_activeUdpUpaters.TryGetValue(name, out UdpUpdateData data))
			    {
			        m_activeUdpUpaters[name].Incr();
			        return;
			    }

			    if (m_allUdpUpdaters.TryGetValue(name, out UdpUpdate u))
			    {
			        m_activeUdpUpaters.Add(name, new UdpUpdateData(u));
			    }
			}
		}
	    private  void ReleaseUdpUpdaterReference(string name)
		{
			lock (m_cachedValuesUpdateLockObject)
			{
			    if (m_activeUdpUpaters.TryGetValue(name, out var data))
			    {
			        m_activeUdpUpaters[name].Decr();
			        if (m_activeUdpUpaters[name].IsReferenced() == false)
			        {
			            m_activeUdpUpaters.Remove(name);

			        }
			    }
			}
		}
		private void RemoveUdpUpdater(string name)
		{
			lock (m_cachedValuesUpdateLockObject)
			{
				if (m_activeUdpUpaters.ContainsKey(name))
				{
					m_activeUdpUpaters.Remove(name);
				}
			}
		}
		#endregion

		protected class UdpUpdateData
		{
			public UdpUpdateData(UdpUpdate funcDelegate)
			{
				m_callback = funcDelegate;
				m_iRefCounter = 0;
				Incr();
			}

			public UdpUpdate UpdateCall { get { return m_callback; } }

			public void Incr()
			{
				m_iRefCounter++;
			}

			public void Decr()
			{
				PriroraAssert.Assert(m_iRefCounter > 0);
				m_iRefCounter--;
			}

			public int GetNumberOfRefs()
			{
				return m_iRefCounter;
			}

			public bool IsReferenced()
			{
				return m_iRefCounter > 0;
			}

			public void InvokeCall()
			{
				UpdateCall();
			}

			private readonly UdpUpdate m_callback;
			private int		m_iRefCounter;
		}

		#region Helper Classes

		/// <summary>
		/// ClientProeprtyRegInfo is a lightweight property path syncronising class.
		/// This keeps track of the required information for a client, what the property it wants is, and
		/// what its desired level of communication is (one-way, two-way)
		/// </summary>
		private class ClientProeprtyRegInfo : DependencyObject
		{
			private readonly AsyncServerSocket m_asyncServerSocket;
			private readonly string m_bindingPath;
			private object m_lastValue;
			private readonly bool m_sendAsUdp;
			private readonly BindingExpressionBase m_bindingExpressionBase;
			private readonly object m_lockObject = new object();
			private readonly List<string> m_clientIdentifiers = new List<string>();

			private static readonly DependencyProperty DpProperty =
				DependencyProperty.Register("s_dp", typeof (object), typeof (ClientProeprtyRegInfo),
					new FrameworkPropertyMetadata(null, DpChanged));

			private object Dp
			{
				set
				{
					Dispatcher.Invoke(TopLevelExceptionHandling.Wrap(() => SetValue(DpProperty, value), ViewModelBridge.s_logger));
				}
			}

            public string TargetPropertyPath
            {
                get { return m_bindingPath; }
            }

            private static void DpChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                if (e.NewValue == e.OldValue || e.NewValue == null)
                {
                    return;
                }

                if (!(d is ClientProeprtyRegInfo model))
                {
                    return;
                }

                var bindingExpr = BindingOperations.GetBindingExpression(model, DpProperty);
                if (bindingExpr != null && bindingExpr.Status != BindingStatus.Active)
                {
                    var path = "Unknown path";
                    if (model.m_clientIdentifiers.Count > 0)
                    {
                        path = model.m_clientIdentifiers.First();
                    }
                    switch (bindingExpr.Status)
                    {
                        case BindingStatus.PathError:
                            s_logger.TraceEvent(TraceEventType.Error, 0,
                                "Binding error - source path could not be resolved - '{0}'", path);
                            break;
                        case BindingStatus.UpdateTargetError:
                            s_logger.TraceEvent(TraceEventType.Error, 0,
                                "Binding error - a legal value could not be obtained from the source - '{0}'", path);
                            break;
                        case BindingStatus.UpdateSourceError:
                            s_logger.TraceEvent(TraceEventType.Error, 0,
                                "Binding error - the value could not be sent to the source (mismatched types?)- '{0}'",
                                path);
                            break;
                    }

                    return;
                }


                SendData(model, e.NewValue);
            }

            /// <summary>
            /// Build a message from a protobuf wrapper object and distribute to all registered clients
            /// </summary>
            private static void SendData(ClientProeprtyRegInfo model, object toSend)
            {
                var fromSendSettingConverter = toSend;
                var printLaw = toSend as PRIRORA.TalbeVik.Laws.ILaw;
                if (printLaw != null)
                {
                    string[] transformValue;
                    if (toSend is PRIRORA.TalbeVik.Laws.TempestFaderGainLaw)
                    {
                        // inf as bottom of range
                        transformValue = "INF,-50,-40,-30,-20,-10,-5,0,5,10".Split(',');
                    }
                    else
                    {
                        transformValue = "0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100".Split(',');
                    }
                    var len = transformValue.Length;
                    var adjustedResponse = "";
                    for (var j = 0; j < len; j++)
                    {
                        var item = transformValue[j];
                        if (item == "INF")
                        {
                            adjustedResponse = adjustedResponse + item + ":0|";
                        }
                        else if (double.TryParse(item, out var toSearch))
                        {
                            if (printLaw != null)
                            {
                                double value = printLaw.FunctionToControl(toSearch) / 10;
                                adjustedResponse = adjustedResponse + item + ":" + value;
                                if (j != len - 1)
                                {
                                    adjustedResponse += "|";
                                }
                            }
                        }
                    }

                    fromSendSettingConverter = adjustedResponse;
                }

                var wrapper = ProtobufWrapperFactory.CreateWrapper(fromSendSettingConverter);
                if (wrapper != null)
                {
                    var isTCP = !model.m_sendAsUdp;
                    var eventType = isTCP
                        ? AsyncServerSocket.EMessageEventType.EMET_ValueUpdate
                        : AsyncServerSocket.EMessageEventType.EMET_DataStream;

                    lock (model.m_lockObject)
                    {
                        model.m_lastValue = toSend;

                        foreach (var identifier in model.m_clientIdentifiers.ToList())
                        {
                            model.m_asyncServerSocket.SendNewMessage(eventType, identifier, wrapper, isTCP);
                        }
                    }
                }
                else
                {
                    s_logger.TraceEvent(TraceEventType.Error, 0, "Unable to find protobuf wrapper for type '{0}'",
                        fromSendSettingConverter.GetType());
                }
            }

            internal ClientProeprtyRegInfo(BaseRootViewModel source, string bindingPath, BindingMode mode,
				AsyncServerSocket asyncServer,
				string identifier, bool sendAsUdp = false)
			{
				m_asyncServerSocket = asyncServer;
				m_sendAsUdp = sendAsUdp;
				m_bindingPath = bindingPath;

				AddClient(identifier);

                var binding = new Binding
                {
                    Source = source,
                    Path = new PropertyPath(bindingPath),
                    Mode = mode,
                    IsAsync = false // Use this flag - ensures that it is getting it direct.
                };

                m_bindingExpressionBase = BindingOperations.SetBinding(this, DpProperty, binding);	//-- This *must* be a private reference, or it will be garbage collected.
			}

			internal void AddClient(string clientIdentifier)
			{
				//-- Add to the clients on this
				lock (m_lockObject)
				{
					if (m_clientIdentifiers.Contains(clientIdentifier) == false)
					{
						m_clientIdentifiers.Add(clientIdentifier);
					}
					else
					{
						if (m_lastValue != null)
						{
							SendData(this, m_lastValue);
						}
					}
				}
			}

			internal void RemoveClient(string clientIdentifier)
			{
				//-- Remove client from this one.				
				lock (m_lockObject)
				{
					m_clientIdentifiers.Remove(clientIdentifier);
				}
			}

			internal void ClearClients()
			{
				lock (m_lockObject)
				{
					m_clientIdentifiers.Clear();
				}
			}

			internal void SetValueFromMessage(ProtobufDataTypes dataType, MemoryStream msgData)
			{
				try
				{
					var wrapperType = ProtobufWrapperFactory.GetWrapperTypeByDataType(dataType);

					var deserializeType = typeof(Serializer).GetMethod("Deserialize", new[] { typeof(Stream) });
					if (deserializeType != null)
					{
						var generic = deserializeType.MakeGenericMethod(wrapperType);
						var args = new object[] { msgData };
						var obj = (IProtobufWrapper)generic.Invoke(null, args);
						Dp = obj.GetValue();
					}
				}
				catch (Exception ex)
				{
					s_logger.TraceEvent(TraceEventType.Error, 0, "Unable to call SetValue for type {0} - {1}", dataType, ex);
				}
			}
		}

        /// <summary>
        /// Provides a facility to call a method on the view model
        /// </summary>
        private class ClientMethodCallInfo : DependencyObject
        {
            private static readonly DependencyProperty DpProperty =
                DependencyProperty.Register("s_dp", typeof (object), typeof (ClientMethodCallInfo),
                    new FrameworkPropertyMetadata(null));

            private readonly BindingExpressionBase m_bindingExpressionBase;
            private readonly string m_bindingMethodName;
            private readonly string m_bindingPath;
            private readonly HashSet<string> m_clientIdentifiers = new HashSet<string>();
            private readonly object m_lockObject = new object();

            private object Dp
            {
                get { return Dispatcher.Invoke(TopLevelExceptionHandling.Wrap(GetSourceObject, ViewModelBridge.s_logger)); }
            }

            public string TargetMethodPath { get { return m_bindingPath; } }

            internal ClientMethodCallInfo(BaseRootViewModel source, string methodName)
            {
                if (SplitMethodName(methodName, out var path, out m_bindingMethodName) == false)
                {                    
                    return;
                }

                var binding = new Binding
                {
                    Source = source,
                    Path = new PropertyPath(path),
                    Mode = BindingMode.OneWay,
                    IsAsync = false // Use this flag - ensures that it is getting it direct.
                };

                m_bindingExpressionBase = BindingOperations.SetBinding(this, DpProperty, binding);  //-- This *must* be a private reference, or it will be garbage collected.

                m_bindingPath = methodName;
            }

			internal void AddClient(string clientIdentifier)
            {
                lock (m_lockObject)
                {
                    m_clientIdentifiers.Add(clientIdentifier);
                }
            }

			internal void RemoveClient(string clientIdentifier)
            {
                lock (m_lockObject)
                {
                    m_clientIdentifiers.Remove(clientIdentifier);
                }
            }

			internal void ClearClients()
            {
                lock (m_lockObject)
                {
                    m_clientIdentifiers.Clear();
                }
            }

			public bool HasClientsRegistered
			{
				get
				{
					lock (m_lockObject)
					{
						return m_clientIdentifiers.Count > 0;
					}
				}
			}
			
            private static bool SplitMethodName(string fullName, out string path, out string methodName)
            {
                var res = false;
                path = string.Empty;
                methodName = string.Empty;

                try
                {
                    var lastPeriod = fullName.LastIndexOf('.');
                    if (lastPeriod >= 0)
                    {
                        path = fullName.Substring(0, lastPeriod);
                        methodName = fullName.Substring(lastPeriod + 1);
                    }
                    else
                    {
                        methodName = fullName;
                    }

                    res = true;
                }
                catch (Exception ex)
                {
                    s_logger.TraceEvent(TraceEventType.Error, 0, "Exception splitting method name: {0}", ex);
                }

                return res;
            }

			internal void InvokeTargetMethod()
			{
				var sourceObj = Dp;

				if (sourceObj == null)
				{
					s_logger.TraceEvent(TraceEventType.Error, 0, "Source object not found for {0}", TargetMethodPath);
					return;
				}
				
                var method = sourceObj.GetType().GetMethod(m_bindingMethodName);

                if (method == null)
                {
                    s_logger.TraceEvent(TraceEventType.Error, 0, "Method not found for {0} {1}", TargetMethodPath, sourceObj);
                    return;
                }

                method.Invoke(sourceObj, null);
            }

            private object GetSourceObject()
            {
                return GetValue(DpProperty);
            }
        }

        #endregion

        private ClientMethodCallInfo MakeMethodCall(string targetPropertyPath)
	    {
	        return new ClientMethodCallInfo(m_rootViewModel, targetPropertyPath);
	    }

		private ClientProeprtyRegInfo CreateRegistrationInfo(string targetPropertyPath, BindingMode mode, string clientIdentifier, bool sendAsUdp = false)
		{
			return new ClientProeprtyRegInfo(m_rootViewModel, targetPropertyPath, mode, m_asyncServerSocket, clientIdentifier, sendAsUdp);
		}
    }

	///<summary>
	/// Represents an object that wraps a protobuf message class, each with a value pertaining to a published c# data value type
	/// and a SetValue() method which writes into a given object
	///</summary>
	public interface IProtobufWrapper
	{
		void SetValue(object value);
		object GetValue();
		/// <summary>
		/// Returns one of c# data types to which the value in the object pertains
		/// </summary>
		ProtobufDataTypes ProtobufDataType { get; }
	}

	/// <summary>
	/// Transferrable types for communications between tablet and view models
	/// </summary>
	public enum ProtobufDataTypes
	{
		Int32,
		UInt32,
		Bool,
		Float,
		Double,
		DoubleArray,
		String,
		OutputValidity,
		InputValidity,
		Visibility,
		LedColourType,
		UdpBroadcastDetails,
		ByteArray,
		EffectsRackType,
		UDPRegistrationData,
		TCPRegistrationData,
		TfAnalyserIrDisplayMode,
	}
}
