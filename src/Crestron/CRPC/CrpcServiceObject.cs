/*
 * Publishes changes to the object directory as the ObjectDirectoryChanged event. Each of the two
 * raise methods describes one object with CrpcUtility.BuildGetObjectsDictionary and puts it in
 * either the added list or the removed list. Both lists are always included, so receivers get the
 * same shape for additions and removals. Both methods go through one private method that invokes
 * the handlers and swallows their exceptions.
 */
using System;
using System.Collections.Generic;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    /// <summary>
    /// A proxy class for the internal Crpc service. This represents the Crpc service
    /// on the server side.
    /// </summary>
    [CrpcObject("CD773BC0-3EAB-4E76-9B5E-1A11EA5BF368", Version = "1.0")]
    public class CrpcServiceObject
    {
        #region Events

        /// <summary>
        /// This event is invoked when the object directory is changed
        /// </summary>
        [CrpcMember]
        public event CrpcEventHandler<ObjectDirectoryChangedEventArgs> ObjectDirectoryChanged;

        #endregion

		internal void RaiseObjectDirectoryAddEvent(ICrpcObject objentry)
        {
            // Capacities match the fixed content: nothing removed, exactly one object added, and
            // two keys in the payload.
            var objectsRemoved = new List<Dictionary<string, object>>(0);
            var objectsAdded = new List<Dictionary<string, object>>(1);

			Dictionary<string, object> changes = new Dictionary<string, object>(2);
			
			var addedObjEntryDic = CrpcUtility.BuildGetObjectsDictionary(objentry);
			objectsAdded.Add(addedObjEntryDic);

            // Both keys are set even when a list is empty, so a receiver can read either key
            // without checking for it.
            changes[CrpcConstants.CrpcServiceConstants.CRPC_EVENT_OBJECTS_ADDED] = objectsAdded;
            changes[CrpcConstants.CrpcServiceConstants.CRPC_EVENT_OBJECTS_REMOVED] = objectsRemoved;

            var eventArgs = new ObjectDirectoryChangedEventArgs(changes);

            OnRaiseObjectDirectoryChangedEvent(eventArgs);
        }

        internal void RaiseObjectDirectoryRemovedEvent(ICrpcObject objentry)
        {
            var objectsAdded = new List<Dictionary<string, object>>(0);
            var objectsRemoved = new List<Dictionary<string, object>>(1);

			var changes = new Dictionary<string, object>(2);

			// The removed object is described in the same dictionary form that the added case
			// uses.
			var removedObjEntryDic = CrpcUtility.BuildGetObjectsDictionary(objentry);
			objectsRemoved.Add(removedObjEntryDic);

			changes[CrpcConstants.CrpcServiceConstants.CRPC_EVENT_OBJECTS_ADDED] = objectsAdded;
			changes[CrpcConstants.CrpcServiceConstants.CRPC_EVENT_OBJECTS_REMOVED] = objectsRemoved;

			var eventArgs = new ObjectDirectoryChangedEventArgs(changes);

			OnRaiseObjectDirectoryChangedEvent(eventArgs);
        }

        /// <summary>
        /// Raising through a local copy means that a handler removed by another thread between the
        /// null check and the call cannot cause a call through null.
        /// </summary>
        private void OnRaiseObjectDirectoryChangedEvent(ObjectDirectoryChangedEventArgs args)
        {
            // Copy to a temporary variable to be thread-safe.
            try
            {
                // Multicast invocation stops at the first handler that throws, so handlers after a
                // failing one are not called for this change. The exception never reaches the code
                // that changed the directory.
                var tmp = ObjectDirectoryChanged;
                if (tmp != null)
                    tmp(this, args);
            }
            catch (Exception)
            {
                // swallow the exceptions thrown from members of the event
            }
        }
    }
}
