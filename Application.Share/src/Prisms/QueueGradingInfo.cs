using Application.Share.Services;

namespace Application.Share.Prisms
{
    /// <summary>
    /// 队列分档：每个档位的队列数量（Layer）与是否已满；由第一次的档位信息建立，每放行一个组件加一，清线时按分档机的实际数量重置
    /// </summary>
    public static class QueueGradingInfo
    {
        private static readonly Dictionary<int, QueueInfo> _infos = new Dictionary<int, QueueInfo>();
        private static readonly Dictionary<int, int> _maxCounts = new Dictionary<int, int>();

        public static bool InitDone { get; private set; }

        /// <summary>
        /// 按 档位号 → 设定数量 建立各档位，队列数量为 0
        /// </summary>
        public static void InitInfos(Dictionary<int, int> trayMaxCounts)
        {
            lock (_infos)
            {
                _infos.Clear();
                foreach (var (trayNo, maxCount) in trayMaxCounts)
                {
                    _infos[trayNo] = new QueueInfo { TrayNo = trayNo, Layer = 0, IsFull = maxCount <= 0 };
                    _maxCounts[trayNo] = maxCount;
                }
                InitDone = true;
            }
        }

        /// <summary>
        /// 清线：档位的队列数量为分档机内的实际数量，达到设定数量即为满
        /// </summary>
        public static void ClearLineTrayInfo(int trayNo, int actCount, int maxCount)
        {
            lock (_infos)
            {
                _infos[trayNo] = new QueueInfo { TrayNo = trayNo, Layer = actCount, IsFull = maxCount <= actCount };
                _maxCounts[trayNo] = maxCount;
            }
        }

        /// <summary>
        /// 组件已放行到该档位：队列数量加一（满档后的组件为新一托的第 1 层，与分档计算的层号一致），达到设定数量即为满
        /// </summary>
        public static void AddModule(int trayNo)
        {
            lock (_infos)
            {
                if (!_infos.TryGetValue(trayNo, out var info))
                    return;
                var maxCount = _maxCounts[trayNo];
                info.Layer = maxCount > 0 && info.Layer >= maxCount ? 1 : info.Layer + 1;
                info.IsFull = maxCount <= info.Layer;
            }
        }

        /// <summary>
        /// 各档位信息的副本，按档位号排序
        /// </summary>
        public static List<QueueInfo> GetTrayInfos()
        {
            lock (_infos)
            {
                return _infos.Values.OrderBy(m => m.TrayNo).Select(Copy).ToList();
            }
        }

        /// <summary>
        /// 档位信息的副本；没有该档位时为 null
        /// </summary>
        public static QueueInfo? GetTrayInfo(int trayNo)
        {
            lock (_infos)
            {
                return _infos.TryGetValue(trayNo, out var info) ? Copy(info) : null;
            }
        }

        private static QueueInfo Copy(QueueInfo info) => new QueueInfo { TrayNo = info.TrayNo, Layer = info.Layer, IsFull = info.IsFull };
    }
}
