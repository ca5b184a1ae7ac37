namespace Hellang.MessageBus {
    /// <summary>
    /// Marks a class as a message handler; implement <see cref="IHandle{T}"/> for each message
    /// type to receive.
    /// </summary>
    public interface IHandle {
    }
}
