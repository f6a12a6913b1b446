/*
 * Adds an in-state flag and a delay value to NodeService. Each setter stores its value and sends
 * it with its own command id while holding the categoryID lock, the same lock ContextScope holds
 * while building its status message.
 */
namespace AudioEngine
{
	using System;

	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using BuilderOptions = Blacklight.BuilderOptions;

	public abstract class ViewService : NodeService, MenuItemAttribute
	{
		private readonly Int32 inStateCommandId;
		private readonly Int32 delayCommandId;

		protected Boolean containerCollection;
		protected UInt32 rootWindow;

		protected ViewService(
			BuilderOptions builder,
			Int32 index,
			Int32 commandId,
			Int32 inStateCommandId,
			Int32 delayCommandId,
			Int32 slot)
			: base(builder, index, commandId, slot)
		{
			this.inStateCommandId = inStateCommandId;
			this.delayCommandId = delayCommandId;
		}

		/// <summary>
		/// Both default to 0. ContextHelper and CommandFactory override AllocateTemplate.
		/// </summary>
		public virtual UInt32 CleanDevice => 0u;

		public virtual UInt32 AllocateTemplate => 0u;

		public Boolean FindToolbar
		{
			get
			{
				return this.containerCollection;
			}

			set
			{
				lock (categoryID)
				{
					this.containerCollection = value;

					this.DisposeToolbar(this.inStateCommandId, this.containerCollection);
				}
			}
		}

		public UInt32 ProcessClient
		{
			get
			{
				return this.rootWindow;
			}

			set
			{
				lock (categoryID)
				{
					this.rootWindow = value;

					this.DisableCommand(this.delayCommandId, this.rootWindow);
				}
			}
		}
	}
}
