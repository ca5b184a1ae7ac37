/*
 * Declares a source of suggestions matching a filter string, and a left or right placement for an
 * icon.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SymeVik.UserControls {
    public interface ISuggestionProvider {
        IEnumerable GetSuggestions(string filter);
    }
    public enum IconPlacement {
        Left, Right
    }
}
