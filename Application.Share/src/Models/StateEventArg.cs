/*
 * Payload pairing a stage name with its state text for StateEvent.
 */
using Application.Share.Types;

namespace Application.Share.Models
{
    public class StateEventArg
    {
        public StateNameType StateName { get; set; }

        public string State { get; set; }
    }
}
