/*
 * Holds shared constants: a day count, two position flag values, version and update texts, and two
 * pairs of result labels.
 */
using System;

namespace Prirelin.Wpf.Barcodes.Assets.Consts
{
    class AppConsts
    {
        public const int DbSavedDays = 7;
        public const int InPostion = 1;

        public const int OutOfPostion = 0;

        public const string Version = "V2.7.1";

        public const string UpdateDate = "2025-03-26";

        public const string 合格 = "合格";
        public const string 失败 = "失败";
        public const string OK = "OK";
        public const string NG = "NG";
    }
}
