namespace Hellang.MessageBus {
    /// <summary>
    /// Represents a handler for messages of a specific type.
    /// </summary>
    public interface IHandle<in T> : IHandle {
        /// <summary>
        /// Handles the specific message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Handle(T message);
    }
}
