using System;
using System.ComponentModel;

namespace Hellang.MessageBus {
    /// <summary>
    /// Hides the standard object members from the editor.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IHideObjectMembers {
        /// <summary>
        /// Gets the type of the current instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Type GetType();
    }
}
