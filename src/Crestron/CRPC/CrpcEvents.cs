/*
 * Tracks which client transports have subscribed to which events of exposed objects, and forwards
 * raised events to them as JSON-RPC notifications. RegisterEvent stores a subscription under its
 * event-args type. For the first subscription of an object's event, it also attaches a reflected
 * RaiseEvent<T> delegate to that event. When the object fires, RaiseEvent picks the records of
 * that args type and event whose object instance is the sender. It serializes one notification
 * per record while holding the lock and sends them after releasing it. The UnregisterEvent
 * overloads remove records by exact subscription, by client, by every client of a server
 * transport, or by object name; the last also detaches the delegates from the object.
 */
using Crestron.CRPC.Common;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Crestron.CRPC
{
    public class CrpcEvents : ICrpcEvents
    {
        /// <summary>
        /// Subscriptions grouped by event-args type; RaiseEvent looks them up by the runtime type
        /// of the args it receives.
        /// </summary>
        private readonly Dictionary<Type, List<CrpcEventInfo>> _registeredEvents = new Dictionary<Type, List<CrpcEventInfo>>();
        private readonly XLockObject _registeredEventsSync = new XLockObject();
        /// <summary>
        /// One handler delegate per event, cached across all instances of this class because the
        /// field is static.
        /// </summary>
        private static readonly Dictionary<EventInfo, Delegate> _eventDelegateMap = new Dictionary<EventInfo, Delegate>();
        private static readonly XLockObject _eventDelegateSync = new XLockObject();
        /// <summary>
        /// For each object instance, the events whose handler has already been attached, so a
        /// handler is attached at most once per instance and event.
        /// </summary>
        private readonly Dictionary<object, List<EventInfo>> _eventInstanceMap = new Dictionary<object, List<EventInfo>>();
        private readonly XLockObject _eventInstanceSync = new XLockObject();

        public CrpcEvents()
        {
        }

        public void RegisterEvent(IClientTransportLayer transport, string eventName, string handle, EventInfo ei, ICrpcObject crpcObj, Type paramType)
        {
            CrpcEventInfo eventInfo = new CrpcEventInfo();
            eventInfo.Handle = handle;
            eventInfo.EventName = eventName;
            eventInfo.TransportLayer = transport;
            eventInfo.Object = crpcObj;
            eventInfo.EventInfo = ei;
            bool addEvent = false;

            using (new XLock(_registeredEventsSync))
            {
                List<CrpcEventInfo> eventList;
                if (_registeredEvents.TryGetValue(paramType, out eventList))
                {
                    bool addItem = true;
                    foreach (var evinfo in eventList)
                    {
                        // Matching uses the transport, the object name and the event name. A
                        // repeat registration for the same event therefore only replaces the
                        // handle.
                        if (evinfo.TransportLayer == transport && evinfo.Object.Name == crpcObj.Name && evinfo.EventName == eventName)
                        {
                            evinfo.Handle = handle;
                            // found an event for this transport layer and crpc object so just update the handle
                            addItem = false;
                            break;
                        }
                    }

                    if (addItem)
                    {
                        // Found a list of events which match the paramType.  Added it to the end of that list.
                        addEvent = true;
                        _registeredEvents[paramType].Add(eventInfo);
                    }
                }
                else
                {
                    addEvent = true;

                    // Didn't find a mapping for this event parameter type.  Create a mapping.
                    List<CrpcEventInfo> eventInfoList = new List<CrpcEventInfo>();
                    eventInfoList.Add(eventInfo);
                    _registeredEvents.Add(paramType, eventInfoList);
                }
            }

            // The handler is attached only when a new record was added, and this happens after the
            // subscription lock is released; attachment takes its own lock.
            if (addEvent)
            {
                //Use reflection to to create the event.add the event delegate to the object
                Delegate eventDelegate = GetEventHandler(ei);
                AddEventHandlerToObject(ei, crpcObj, paramType, eventDelegate);
            }
        }

        //Unregister a client with a connection to the CRPC server
        public void UnregisterEvent(IServerTransportLayer serverTrans)
        {
            // Delegates to the per-client overload, so every subscription held by each connected
            // client is dropped.
            foreach (var client in serverTrans.Clients)
                UnregisterEvent(client);
        }

        public void UnregisterEvent(IClientTransportLayer clientTrans, string eventName, string handle, ICrpcObject obj)
        {
            using (new XLock(_registeredEventsSync))
            {
                // A record is removed only when the transport, event name, object and handle all
                // match.
                Predicate<CrpcEventInfo> predicate = info => 
                {
                    return info.TransportLayer.Equals(clientTrans) &&
                    info.EventName.Equals(eventName) &&
                    info.Object.Equals(obj) &&
                    info.Handle.Equals(handle);
                };

                // First finds the lists that hold at least one match, then runs RemoveAll on just
                // those lists. Lists emptied this way stay in the dictionary under their args
                // type.
                List<List<CrpcEventInfo>> eventsToRemove = new List<List<CrpcEventInfo>>();
                foreach (List<CrpcEventInfo> eventList in _registeredEvents.Values)
                {
                    bool remove = false;

                    foreach (var evnt in eventList)
                    {
                        remove = predicate(evnt);

                        if (remove)
                        {
                            break;
                        }
                    }

                    if (!remove)
                    {
                        continue;
                    }

                    eventsToRemove.Add(eventList);
                }

                foreach (var removeEvt in eventsToRemove)
                {
                    removeEvt.RemoveAll(predicate);
                }
            }
        }

        public void UnregisterEvent(IClientTransportLayer clientTrans)
        {
            using (new XLock(_registeredEventsSync))
            {
                foreach (List<CrpcEventInfo> list in _registeredEvents.Values)
                {
                    List<int> indexesToRemove = new List<int>();

                    // Indexes are gathered from highest to lowest, so each RemoveAt leaves the
                    // remaining indexes unshifted. For example, matches at 0 and 2 give [2, 0];
                    // removing 2 first keeps index 0 valid.
                    for (int i = list.Count - 1; i >= 0; --i)
                    {
                        CrpcEventInfo eventInfo = list[i];
                        if (eventInfo.TransportLayer.Equals(clientTrans))
                        {
                            indexesToRemove.Add(i);
                        }
                    }

                    foreach (int index in indexesToRemove)
                    {
                        list.RemoveAt(index);
                    }
                }
            }
        }

        public void UnregisterEvent(ICrpcObject obj)
        {
            using (new XLock(_registeredEventsSync))
            {
                foreach (List<CrpcEventInfo> list in _registeredEvents.Values)
                {
                    List<int> indexesToRemove = new List<int>();

                    for (int i = list.Count - 1; i >= 0; --i)
                    {
                        CrpcEventInfo eventInfo = list[i];
                        // Objects are matched by Name, not by reference, which is consistent with
                        // how RegisterEvent detects duplicates.
                        if (eventInfo.Object.Name == obj.Name)
                        {
                            indexesToRemove.Add(i);
                        }
                    }

                    foreach (int index in indexesToRemove)
                    {
                        list.RemoveAt(index);
                    }
                }
            }

            // The delegates come off the object's events, so the object is no longer held here and
            // gets them back when it is registered and subscribed again.
            using (new XLock(_eventInstanceSync))
            {
                List<EventInfo> attached;
                if (_eventInstanceMap.TryGetValue(obj.Instance, out attached))
                {
                    foreach (EventInfo ei in attached)
                        ei.RemoveEventHandler(obj.Instance, GetEventHandler(ei));
                    _eventInstanceMap.Remove(obj.Instance);
                }
            }
        }

        public void RaiseEvent<T>(Object sender, T e, EventInfo ei) where T : CrpcEventArgs
        {
            // The lookup uses the runtime type of the args, not T. A derived args type therefore
            // finds only the subscriptions registered under that exact type.
            Type argsType = e.GetType();

            CrpcService.Instance.WriteToLog(LogLevel.Trace, "RaiseEvent called with type: {0}", new object[] { argsType.ToString() });

            List<EventDataInfo> eventData = new List<EventDataInfo>();

            using (new XLock(_registeredEventsSync))
            {
                List<CrpcEventInfo> eventList;
                if (_registeredEvents.TryGetValue(argsType, out eventList))
                {
                    foreach(CrpcEventInfo cei in eventList)
                    {
                        // The handler is shared by every instance with this event, so the
                        // sender's reference identity picks out which object's subscribers get the
                        // event, and the event it fired picks out their subscriptions to it.
                        if (cei.Object.Instance != sender || cei.EventInfo != ei)
                        {
                            //Do not send this event
                            continue;
                        }

                        EventDataInfo edi = GenerateEventdataToClient(cei, e);
                        if (edi != null)
                        {
                            eventData.Add(edi);
                        }
                    }
                }
            }

            // Sending happens after the lock is released, so a slow or failing transport does not
            // block registration or other raises.
            if (eventData.Count > 0)
            {
                foreach (var evdata in eventData)
                {
                    SendEventToClient(evdata);
                }
            }

        }

        private class EventDataInfo
        {
            IClientTransportLayer _transport;
            public IClientTransportLayer Transport { get { return _transport; } set { _transport = value; } }

            byte[] _data;
            public byte[] Data { get { return _data; } set { _data = value; } }
        }

        private EventDataInfo GenerateEventdataToClient(CrpcEventInfo cei, CrpcEventArgs args)
        {
            try
            {
                // Uses the name the client registered, the one the directory holds the event under.
                string evname = cei.EventName;
                // System objects are addressed as "Crpc", so their notifications go out as method
                // "Crpc.Event".
                string objname = cei.Object.IsSystemObject ? "Crpc" : cei.Object.Name;
                JSONRPCEvent response = new JSONRPCEvent(objname, new JSONRPCEvent.JSONRPCEventParams(evname, cei.Handle, args.EventParameters), 1);
				string jsonString = CrpcSerializer.Serialize(response);
                CrpcService.Instance.WriteToLog(LogLevel.Trace, "RPC-EVENT {0}: {1}", new object[] { cei.TransportLayer.ToString(), jsonString });
                EventDataInfo ed = new EventDataInfo
                {
                    Transport = cei.TransportLayer,
                    Data = cei.TransportLayer.Encoding.GetBytes(jsonString),
                };

                return ed;
            }
            catch (Exception ex)
            {
                // A serialization failure is logged and yields null, and RaiseEvent then skips
                // that subscriber.
                CrpcService.Instance.WriteToLog(LogLevel.Error, "Caught exception during event serialization: {0}", new object[] { ex.ToString() });
            }

            return null;
        }

        /// <summary>
        /// Catches and logs send errors, so one failing client does not stop delivery to the rest
        /// of the list.
        /// </summary>
        private void SendEventToClient(EventDataInfo eventData)
        {
            try
            {
                eventData.Transport.Send(eventData.Data);
            }
            catch (Exception ex)
            {
                CrpcService.Instance.WriteToLog(LogLevel.Error, "Caught exception during send event data to client: {0}", new object[] { ex.ToString() });
            }
        }


        private Delegate GetEventHandler(EventInfo ei)
        {
            using (new XLock(_eventDelegateSync))
            {
                Delegate retVal;
                if (!_eventDelegateMap.TryGetValue(ei, out retVal))
                {
                    // Builds the closed generic RaiseEvent<argsType> of a forwarder that holds this
                    // instance and the event, as a delegate of the event's own handler type.
                    // Because the cache is static, an entry created by one instance is reused by
                    // all of them.
                    Type argsType = CrpcUtility.GetEventArgsType(ei);
                    var raiseEventDefinition = typeof(EventForwarder).GetMethod("RaiseEvent");
                    var raiseEvent = raiseEventDefinition.MakeGenericMethod(new Type[] { argsType });
                    retVal = Delegate.CreateDelegate(ei.EventHandlerType, new EventForwarder(this, ei), raiseEvent);
                    _eventDelegateMap[ei] = retVal;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Passes one event on to RaiseEvent together with that event, so events sharing an args
        /// type reach only their own subscriptions.
        /// </summary>
        private class EventForwarder
        {
            private readonly CrpcEvents _events;
            private readonly EventInfo _eventInfo;

            public EventForwarder(CrpcEvents events, EventInfo ei)
            {
                _events = events;
                _eventInfo = ei;
            }

            public void RaiseEvent<T>(Object sender, T e) where T : CrpcEventArgs
            {
                _events.RaiseEvent(sender, e, _eventInfo);
            }
        }

        private void AddEventHandlerToObject(EventInfo ei, ICrpcObject target, Type paramType, Delegate handler)
        {
            using (new XLock(_eventInstanceSync))
            {
                // The check and the attach both run under _eventInstanceSync, so two concurrent
                // registrations cannot attach the same handler twice.
                if (!IsEventDelegateAdded(target.Instance, ei))
                {
                    ei.AddEventHandler(target.Instance, handler);
                }
            }
        }

        /// <summary>
        /// Caller must hold _eventInstanceSync. This check also records the event, so it returns
        /// false the first time for an instance and event, and true on every later call.
        /// </summary>
        private bool IsEventDelegateAdded(object obj, EventInfo ei)
        {
            List<EventInfo> eventList;
            if(_eventInstanceMap.TryGetValue(obj, out eventList))
            {
                bool returnVal = eventList.Contains(ei);
                if(!returnVal)
                {
                    eventList.Add(ei);
                }
                return returnVal;
            }
            else
            {
                List<EventInfo> attachedEvents = new List<EventInfo>();
                attachedEvents.Add(ei);
                _eventInstanceMap.Add(obj, attachedEvents);
                return false;
            }
        }
    }
}
