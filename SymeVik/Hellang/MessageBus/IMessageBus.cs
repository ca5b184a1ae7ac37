using System;

namespace Hellang.MessageBus {
    /// <summary>
    /// A publish / subscribe service used by view models to communicate with each other.
    /// </summary>
    public interface IMessageBus : IHideObjectMembers {
        /// <summary>
        /// Performs the necessary registration for the specified target object.
        /// </summary>
        /// <param name="target">The target object.</param>
        void Subscribe(object target);

        /// <summary>
        /// Unsubscribes the specified target object.
        /// </summary>
        /// <param name="target">The target object.</param>
        void Unsubscribe(object target);

        /// <summary>
        /// Publishes a new instance of the message type to the <see cref="IMessageBus"/> instance.
        /// </summary>
        void Publish<T>() where T : new();

        /// <summary>
        /// Publishes the specified message to the <see cref="IMessageBus"/> instance.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="ArgumentNullException">If message is <c>null</c>.</exception>
        void Publish<T>(T message);

        /// <summary>
        /// Clears all subscribers from the <see cref="IMessageBus"/> instance.
        /// </summary>
        void Clear();
    }
}
