// Stand-in for the Prism library, written from the repo's callers: the names under which views
// are registered for navigation and for dialogs (the repo imports Prism.Navigation).
using System.Collections.Concurrent;

namespace Prism.Navigation
{
    internal static class ViewRegistry
    {
        internal static readonly ConcurrentDictionary<string, Type> Navigation = new();
        internal static readonly ConcurrentDictionary<string, Type> Dialogs = new();
    }
}
