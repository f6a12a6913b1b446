/*
 * Splits a fixed pool of inputs into contiguous blocks, one block per recorder, with the block
 * size set by the client's sample rate. A map records which recorder owns each input, and every
 * change to it goes through a shared lock. A sample-rate change recomputes the block size and, if
 * the size differs, reallocates every known recorder. Attach, detach and recorder-number events
 * allocate, release or reallocate a single recorder. Recorder number N takes the Nth block, and
 * number 0 takes none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
	internal sealed class FormCollectionBuilderType
	{
		private static readonly MethodSiteBuilderType[] parentName = MethodSiteBuilderType.SearchStream.ToArray();
		private static readonly MethodSiteBuilderType[] lastSyncObject = new MethodSiteBuilderType[0];
		private readonly object nextWrapper;
		private readonly Dictionary<MethodSiteBuilderType, Recorder> containerSet;
		private uint previousNode;

		public FormCollectionBuilderType(Client parentName)
		{
			nextWrapper = new object();
			// Every input starts unowned, and a null value marks a free input.
			this.containerSet = FormCollectionBuilderType.parentName.ToDictionary(method => method, method => (Recorder) null);
			parentName.SampleRateChanged += this.BuildImage;
			// The block size starts at 0, so this reallocates existing recorders only when the
			// current rate yields a nonzero size.
			this.ListBookmark(parentName);
			// Recorders attached before this allocator follow their number from here on too.
			foreach (var recorder in StreamFactoryBuilderType.ReduceBuilder)
				recorder.RecorderNumberChanged += this.PrintPage;
			StreamFactoryBuilderType.lastSyncObject += this.RegisterReference;
			StreamFactoryBuilderType.nextWrapper += this.PublishQueue;
		}

		/// <summary>
		/// Sets the block size per recorder: 64 inputs at 96 kHz, 32 at 192 kHz, and 0 for any
		/// other rate, which leaves every recorder with no inputs.
		/// </summary>
		private static uint ReduceBuilder(SampleRate parentName)
		{
			switch (parentName)
			{
				case SampleRate.Khz96:
					return 64;
				case SampleRate.Khz192:
					return 32;
				default:
					return 0;
			}
		}

		private void ListBookmark(Client parentName)
		{
			this.ViewConnection = FormCollectionBuilderType.ReduceBuilder(parentName.SampleRate);
		}

		private uint ViewConnection
		{
			get { return previousNode; }
			set
			{
				// Setting the same size again does nothing, so only a real change in size starts a
				// reallocation pass.
				if (previousNode == value) return;
				previousNode = value;
				SearchStream();
			}
		}

		private void SearchStream()
		{
			foreach (var recorder in StreamFactoryBuilderType.ReduceBuilder)
			{
				try
				{
					// A failure for one recorder is logged, and the loop moves on to the next
					// recorder.
					EnableAspect(recorder);
				}
				catch (Exception exception)
				{
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error,
						0,
						"Error reassigning inputs of recorder: {0}.", exception.Message);
				}
			}
		}

		private void EnableAspect(Recorder parentName)
		{
			lock (nextWrapper)
			{
				// The unchanged-allocation check below compares only the length and the first
				// input's number. Because every block is a contiguous slice of one pool, these two
				// values identify the block.
				var oldMethods = parentName.BuildImage.ViewConnection;
				var newMethods = this.DeleteFunction(parentName.RecorderNumber);
				// If allocation remains the same then don't do anything.
				if (oldMethods.Length > 0 && oldMethods.Length == newMethods.Length
					&& oldMethods[0].EnableAspect == newMethods[0].EnableAspect)
					return;
				parentName.BuildImage.ViewConnection = newMethods;
				// Old inputs are freed only if the map still lists this recorder as their owner,
				// so an input already claimed by another recorder keeps that owner.
				foreach (var method in oldMethods)
					if (ReferenceEquals(containerSet[method], parentName)) containerSet[method] = null;
				foreach (var method in newMethods) containerSet[method] = parentName;
			}
		}

		private void DeleteClient(Recorder parentName)
		{
			lock (nextWrapper)
			{
				foreach (var method in parentName.BuildImage.ViewConnection) containerSet[method] = null;
				// The recorder is left with the shared empty array.
				parentName.BuildImage.ViewConnection = lastSyncObject;
			}
		}

		private MethodSiteBuilderType[] DeleteFunction(int parentName)
		{
			// Recorder number 0 gets no block.
			if (parentName == 0) return lastSyncObject;

			// An int multiplied by a uint is computed as a long. Example: recorder 3 at 192 kHz
			// starts at (3 - 1) * 32 = 64 and takes inputs 64 to 95. If the range runs past the
			// pool or the start is negative, Array.Copy throws and the calling handler logs the
			// error.
			long num = (parentName - 1) * ViewConnection;
			var methods = new MethodSiteBuilderType[ViewConnection];
			Array.Copy(FormCollectionBuilderType.parentName, num, methods, 0, ViewConnection);
			return methods;
		}

		private void BuildImage(object parentName, EventArgs lastSyncObject)
		{
			// The sender is the client whose sample rate changed.
			ListBookmark((Client)parentName);
		}

		private void RegisterReference(object parentName, RecorderEventArgs lastSyncObject)
		{
			try
			{
				var recorder = lastSyncObject.Recorder;
				RehearsalEnvironment.Trace.TraceEvent(
					TraceEventType.Information,
					0,
					"Recorder \"{0}\" attached.", recorder);
				// Subscribing before allocating means that later number changes also reallocate
				// this recorder.
				recorder.RecorderNumberChanged += this.PrintPage;
				EnableAspect(recorder);
			}
			catch (Exception exception)
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error,
					0,
					"Error handling attachment of recorder: {0}.", exception.Message);
			}
		}

		private void PublishQueue(object parentName, RecorderEventArgs lastSyncObject)
		{
			try
			{
				var recorder = lastSyncObject.Recorder;
				RehearsalEnvironment.Trace.TraceEvent(
					TraceEventType.Information,
					0,
					"Recorder \"{0}\" detached.", recorder);
				// Unsubscribing first stops a number change from reallocating the recorder after
				// its inputs are released.
				recorder.RecorderNumberChanged -= this.PrintPage;
				DeleteClient(recorder);
			}
			catch (Exception exception)
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error,
					0,
					"Error handling detachment of recorder: {0}.", exception.Message);
			}
		}

		private void PrintPage(object parentName, IntValueEventArgs lastSyncObject)
		{
			try
			{
				RehearsalEnvironment.Trace.TraceEvent(
					TraceEventType.Information,
					0,
					"Got \"recorder number changed\" {0}.", lastSyncObject);
				// The sender is the recorder whose number changed.
				this.EnableAspect((Recorder)parentName);
			}
			catch (Exception exception)
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error,
					0,
					"Error handling Recorder number change: {0}.",exception.Message);
			}
		}
	}
}
