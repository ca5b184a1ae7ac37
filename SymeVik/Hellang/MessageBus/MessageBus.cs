// Written for this program: no registry serves the message bus package, and the program holds only its interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Hellang.MessageBus {
    /// <summary>
    /// Delivers each published message to every subscriber that implements
    /// <see cref="IHandle{T}"/> for the message's type (or a base type of it). Subscribers are held
    /// weakly, so a subscriber that is no longer used elsewhere is dropped. Handlers marked with
    /// <see cref="HandleOnUIThreadAttribute"/> run through the marshaller given to the constructor;
    /// all others run on the publishing thread.
    /// </summary>
    public class MessageBus : IMessageBus {
        private readonly Action<Action> _uiThreadMarshaller;
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();
        private readonly object _lock = new object();

        /// <param name="uiThreadMarshaller">Runs an action on the UI thread.</param>
        public MessageBus(Action<Action> uiThreadMarshaller) {
            if (uiThreadMarshaller == null) {
                throw new ArgumentNullException("uiThreadMarshaller");
            }
            _uiThreadMarshaller = uiThreadMarshaller;
        }

        /// <summary>
        /// Registers the target; subscribing the same object twice has no further effect.
        /// </summary>
        public void Subscribe(object target) {
            if (target == null) {
                throw new ArgumentNullException("target");
            }
            lock (_lock) {
                _subscribers.RemoveAll(w => !w.IsAlive);
                if (_subscribers.Any(w => ReferenceEquals(w.Target, target))) {
                    return;
                }
                _subscribers.Add(new WeakReference(target));
            }
        }

        public void Unsubscribe(object target) {
            if (target == null) {
                throw new ArgumentNullException("target");
            }
            lock (_lock) {
                _subscribers.RemoveAll(w => !w.IsAlive || ReferenceEquals(w.Target, target));
            }
        }

        public void Publish<T>() where T : new() {
            Publish(new T());
        }

        public void Publish<T>(T message) {
            if (message == null) {
                throw new ArgumentNullException("message");
            }

            List<object> targets;
            lock (_lock) {
                _subscribers.RemoveAll(w => !w.IsAlive);
                targets = _subscribers.Select(w => w.Target).Where(t => t != null).ToList();
            }

            // The message's run-time type decides, so a handler of a derived type also receives
            // a message published through a base-typed variable.
            var messageType = message.GetType();
            foreach (var target in targets) {
                foreach (var handler in GetHandlers(target.GetType(), messageType)) {
                    var method = handler.Key;
                    var args = new object[] { message };
                    Action invoke = () => Invoke(method, target, args);
                    if (handler.Value) {
                        _uiThreadMarshaller(invoke);
                    }
                    else {
                        invoke();
                    }
                }
            }
        }

        public void Clear() {
            lock (_lock) {
                _subscribers.Clear();
            }
        }

        /// <summary>
        /// The Handle methods of each IHandle&lt;X&gt; the target type implements with X assignable
        /// from the message type, each paired with whether it is marked for the UI thread.
        /// </summary>
        private static IEnumerable<KeyValuePair<MethodInfo, bool>> GetHandlers(Type targetType, Type messageType) {
            foreach (var iface in targetType.GetInterfaces()) {
                if (!iface.IsGenericType || iface.GetGenericTypeDefinition() != typeof(IHandle<>)) {
                    continue;
                }
                if (!iface.GetGenericArguments()[0].IsAssignableFrom(messageType)) {
                    continue;
                }
                var map = targetType.GetInterfaceMap(iface);
                var implementation = map.TargetMethods[0];
                var onUiThread = implementation.IsDefined(typeof(HandleOnUIThreadAttribute), true);
                yield return new KeyValuePair<MethodInfo, bool>(map.InterfaceMethods[0], onUiThread);
            }
        }

        private static void Invoke(MethodInfo method, object target, object[] args) {
            try {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null) {
                // Rethrows the handler's own exception, keeping its stack trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
