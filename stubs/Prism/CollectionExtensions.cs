// Stand-in for the Prism library, written from the repo's callers: the AddRange extension that
// Prism brings to Collection<T> (ObservableCollection among them).
namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
            return collection;
        }
    }
}
