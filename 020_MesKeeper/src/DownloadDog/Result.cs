using System;

namespace MesKeeper.DownloadDog
{
    class Result
    {
        public Item Item { get; set; }

        public bool Success { get; set; }

        public string Message { get; set; }

        public string LocalPath { get; set; }

        public DateTime Moment { get; set; }

        public Result()
        {
            Moment = DateTime.Now;
        }
    }
}
