/*
 * Prism event that carries a bool payload from publishers to subscribers.
 */
using Prism.Events;

namespace Prirelin.Wpf.Barcodes.Events
{
    public class UpdateProjetEvent : PubSubEvent<bool>
    {
    }
}
