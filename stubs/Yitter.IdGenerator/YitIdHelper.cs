// Stand-in for the Yitter.IdGenerator package (not served by any registry here): a snowflake id
// generator with only the members this repo calls. Ids are milliseconds since a base time, shifted
// left over the worker id and a per-millisecond sequence, so they are unique and increase with time.
using System;

namespace Yitter.IdGenerator
{
    public class IdGeneratorOptions
    {
        public ushort WorkerId { get; set; }
        public byte WorkerIdBitLength { get; set; } = 6;
        public byte SeqBitLength { get; set; } = 6;
    }

    public static class YitIdHelper
    {
        private static readonly DateTime BaseTime = new DateTime(2020, 2, 20, 2, 20, 2, 20, DateTimeKind.Utc);
        private static readonly object Locker = new object();
        private static IdGeneratorOptions _options = new IdGeneratorOptions();
        private static long _lastTick;
        private static long _sequence;

        public static void SetIdGenerator(IdGeneratorOptions options)
        {
            lock (Locker) _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public static long NextId()
        {
            lock (Locker)
            {
                var maxSequence = (1L << _options.SeqBitLength) - 1;
                var tick = (long)(DateTime.UtcNow - BaseTime).TotalMilliseconds;
                if (tick < _lastTick) tick = _lastTick;
                if (tick == _lastTick)
                {
                    if (++_sequence > maxSequence) { tick = ++_lastTick; _sequence = 0; }
                }
                else _sequence = 0;
                _lastTick = tick;
                var workerBits = _options.WorkerIdBitLength;
                var worker = _options.WorkerId & ((1L << workerBits) - 1);
                return (tick << (workerBits + _options.SeqBitLength)) | (worker << _options.SeqBitLength) | _sequence;
            }
        }
    }
}
