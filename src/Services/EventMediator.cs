using System;
using System.Collections;
using System.Reflection;

namespace Torrimex.Obdatra.EventMediator
{
    /// <summary>
    /// Marks a method that handles the published events of the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class EventHandlerAttribute : Attribute
    {
        private Type _eventType;

        public EventHandlerAttribute(Type eventType)
        {
            this._eventType = eventType;
        }

        public Type EventType
        {
            get { return this._eventType; }
        }
    }

    /// <summary>
    /// Hands published events to the subscribed objects' [EventHandler] methods. Subscribers are
    /// held weakly, so a subscriber that is no longer used stops receiving events.
    /// </summary>
    public sealed class EventMediatorFacade
    {
        private static ArrayList _subscribers = new ArrayList();

        private EventMediatorFacade()
        {
        }

        /// <summary>
        /// Registers the subscriber (subscribe true) or removes it (false).
        /// </summary>
        public static void Subscribe(object subscriber, bool subscribe)
        {
            lock (_subscribers)
            {
                for (int i = _subscribers.Count - 1; i >= 0; i--)
                {
                    object target = ((WeakReference)_subscribers[i]).Target;
                    if (target == null || target == subscriber)
                        _subscribers.RemoveAt(i);
                }
                if (subscribe)
                    _subscribers.Add(new WeakReference(subscriber));
            }
        }

        /// <summary>
        /// Calls, on this thread, each subscribed method whose attribute names the event's type.
        /// A parameter receives the event itself or the event's public property of its type.
        /// </summary>
        public static void Publish(EventArgs e)
        {
            ArrayList targets = new ArrayList();
            lock (_subscribers)
            {
                foreach (WeakReference reference in _subscribers)
                {
                    object target = reference.Target;
                    if (target != null)
                        targets.Add(target);
                }
            }

            foreach (object target in targets)
            {
                foreach (MethodInfo method in target.GetType().GetMethods())
                {
                    foreach (EventHandlerAttribute attribute in method.GetCustomAttributes(typeof(EventHandlerAttribute), true))
                    {
                        if (attribute.EventType.IsInstanceOfType(e))
                            method.Invoke(target, Arguments(method, e));
                    }
                }
            }
        }

        private static object[] Arguments(MethodInfo method, EventArgs e)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (type.IsInstanceOfType(e))
                {
                    args[i] = e;
                    continue;
                }
                foreach (PropertyInfo property in e.GetType().GetProperties())
                {
                    if (property.PropertyType == type)
                    {
                        args[i] = property.GetValue(e, null);
                        break;
                    }
                }
            }
            return args;
        }
    }
}
