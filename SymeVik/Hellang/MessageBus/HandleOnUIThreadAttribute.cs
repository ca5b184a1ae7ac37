using System;

namespace Hellang.MessageBus {
    /// <summary>
    /// Marks a <see cref="IHandle{T}.Handle"/> method that <see cref="MessageBus"/> runs through
    /// its UI-thread marshaller instead of on the publishing thread.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class HandleOnUIThreadAttribute : Attribute {
    }
}
