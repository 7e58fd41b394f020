/*
 * Holds the backup URL template and the workstation list bound from EapEmulator.json.
 */
using System;

namespace MesKeeper.Eap.Emulator
{
    [Serializable]
    public sealed class VirtualID
    {
        public string BackupUrl { get; set; }

        public Workstation[] Workstations { get; set; }
    }
}
