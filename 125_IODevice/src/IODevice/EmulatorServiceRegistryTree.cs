/*
 * Abstract named, indexed item that raises events when its name or its active flag changes.
 * Setting addressPosition or HideGroup to a new value runs a protected virtual hook, which raises
 * the matching event; setting an equal value raises nothing. Both events add and remove handlers
 * without locks, and Dispose drops their subscribers before the base class disposes.
 */
using System;
using System.Threading;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
namespace PRIRORA.IODevice
{
public	abstract class EmulatorServiceRegistryTree: DriveOptionsRegistryTree
		{
		#region Properties
		public abstract SeverityTraceSource Trace { get; }

        public int GlobalIndex
        {
       
		 get
					{
						return variableCount;
					}
					
		  set
			
					{
						variableCount = value;
              	
        	}
		}

		 public virtual string addressPosition
		{
            	get
				{
               		return lineCollection;
            	}
            	set
				{
               		// Only a real change raises the name event; the old value is saved first so
               		// the event args carry both the old and the new name.
               		if (lineCollection != value)
					{
                  		string env_name = lineCollection;
                  		lineCollection = value;
                  		HandleNameChanged(env_name);
               		}
            	}
			

		}

		 
		/// <summary>
		/// An override that does not call this base version stops the name-changed event from being
		/// raised.
		/// </summary>
		protected virtual void HandleNameChanged(string oldName)
		{
			ViewOutlineAndTestStream(new NameChangedEventArgs(oldName, addressPosition));
		}

		public virtual bool HideGroup
		{
			
		get 
				{
					
				
						return windowID;
					
			}

			set
			{
						// The compare and set run under the lock so two writers can't both see a
						// change. The event is raised after the lock is released, so handlers
						// don't run while it is held.
						lock (namesID)
						{
						
								if(windowID == value)
							{ 
									return;
							}
							windowID=value;
					
						}

					   HandleIsActiveChanged();
			}
		}
		protected virtual void HandleIsActiveChanged()
		{
			
			InsertSolutionAndTestStream();
		}
		#endregion

		#region Events
public event EventHandler<NameChangedEventArgs> timerInitializedAndcancelInitialized
		{
            add
		{
                EventHandler<NameChangedEventArgs> orig_value;
                EventHandler<NameChangedEventArgs> cur_value = m_nameChanged;
                do
				{
                    orig_value = cur_value;
                    EventHandler<NameChangedEventArgs> new_value = (EventHandler<NameChangedEventArgs>)System.Delegate.Combine(orig_value, value);

					// Retries until no other add or remove replaced the delegate between the read
					// and the swap, so concurrent subscriptions are not lost.
					cur_value = Interlocked.CompareExchange(ref m_nameChanged, new_value, orig_value);
                } while (cur_value != orig_value);
            }
            remove
			{
                EventHandler<NameChangedEventArgs> orig_value;
                EventHandler<NameChangedEventArgs> cur_value = m_nameChanged;
                do
				{
                    orig_value = cur_value;
                    EventHandler<NameChangedEventArgs> new_value = (EventHandler<NameChangedEventArgs>)System.Delegate.Remove(orig_value, value);

					cur_value = Interlocked.CompareExchange(ref m_nameChanged, new_value, orig_value);
                } while (cur_value != orig_value);
            }
        }
		protected void ViewOutlineAndTestStream(NameChangedEventArgs urlList)
		{
            // Copies the delegate to a local before the null check so a concurrent unsubscribe
            // cannot null it between the check and the call.
            EventHandler<NameChangedEventArgs> handler = m_nameChanged;
            if (null != handler) handler(this, urlList);
        }
public event EventHandler previousPathAndcancelInitialized
		{
            add
			{
				EventHandler orig_value;
				EventHandler cur_value = m_isActiveChanged;
	            do
				{
					orig_value = cur_value;
					EventHandler new_value = (EventHandler)System.Delegate.Combine(orig_value, value);
					cur_value = Interlocked.CompareExchange(ref m_isActiveChanged, new_value, orig_value);
				} while (cur_value != orig_value);
			}
			remove
			{
				EventHandler orig_value;
				EventHandler cur_value = m_isActiveChanged;
				do
				{
					orig_value = cur_value;
					EventHandler new_value = (EventHandler)System.Delegate.Remove(orig_value, value);
					cur_value = Interlocked.CompareExchange(ref m_isActiveChanged, new_value, orig_value);
				} while (cur_value != orig_value);
			}
		}
		protected void InsertSolutionAndTestStream()
		{
			EventHandler handler = m_isActiveChanged;
			if (null != handler) handler(this, EventArgs.Empty);
		}
		
        #endregion


		#region Object Overrides
           public override string ToString()
		{
			
			// Example: the name "Pump", GlobalIndex 3 and the active flag set give "Pump [GID:
			// 3][active]".
			return string.Format("{0} [GID: {1}][{2}]", addressPosition, GlobalIndex, HideGroup ? "active" : "inactive");
              
       }
	#endregion
		#region IDisposable

		protected override void Dispose(bool disposing) 
		{
			try
			{ 
				// Name-change and active-change subscribers are dropped; the base still disposes on
				// both paths via finally.
				if (disposing)
				{
					m_nameChanged = null;
					m_isActiveChanged = null;
				} 
		
				}
			 finally
			{
           
		 
				base.Dispose(disposing);
				
		
			}
		}
		
		
		
		#endregion


		#region Declarations
		
		/// <summary>
		/// Backing field for HideGroup; it is written under the namesID lock.
		/// </summary>
		bool windowID;
		EventHandler<NameChangedEventArgs> m_nameChanged;
		EventHandler m_isActiveChanged;
		string lineCollection = string.Empty;
		int variableCount;
		readonly object namesID = new object();
		#endregion
	}
}
