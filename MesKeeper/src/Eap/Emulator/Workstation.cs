/*
 * Describes one configured workstation: WksId selects it, the PLC fields locate the connection,
 * and Address with Length name the string that is read.
 */
using System;

namespace MesKeeper.Eap.Emulator
{
    [Serializable]
    public class Workstation
    {
        public string WksId { get; set; }

        public string Protocol { get; set; }

        public string IP { get; set; }

        public int Port { get; set; }

        public string PlcName { get; set; }

        public string Address { get; set; }

        public string Type { get; set; }

        public int Length { get; set; }
    }
}
