/*
 * Agent and ConfigFile only hold settable properties. ConfigFile pairs one Agent settings object
 * with an array of Scanner entries, and neither class has any logic.
 */
using System.Collections.Concurrent;
using System.IO.Ports;

namespace MesKeeper.Mes.ScannerAgent
{
    public sealed class Agent
    {
        public int Port { get; set; }

        public string Command { get; set; }

        public string Empty { get; set; }

        /// <summary>
        /// 手动输入栏宽度。
        /// </summary>
        public int Manual { get; set; }
    }

    public sealed class ConfigFile
    {
        public Agent Agent { get; set; }

        public Scanner[] Scanners { get; set; }
    }
}
