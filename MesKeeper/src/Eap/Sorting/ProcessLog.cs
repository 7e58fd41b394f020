/*
 * Maps one sorting cycle to the process_log table in the eap-sorting store, pairing the scanned
 * barcode and its sorting outcome (position, layer, corner, rotate, flip) with begin and end
 * stamps and a success value. A new instance already carries its key and flag, so callers only
 * fill in the columns.
 */
using Apewer;
using Apewer.Source;
using System;

namespace MesKeeper.Eap.Sorting
{
    /// <summary>
    /// One row per sorting cycle. The key is a compact timestamp plus 14 random characters, so keys
    /// sort by time and are unlikely to collide within the same instant.
    /// </summary>
    [Table("process_log", "eap-sorting")]
    public class ProcessLog : Record, IRecordPrimaryKey
    {
        /// <summary>
        /// Key and Flag are set here rather than by callers, so every instance gets its key as soon
        /// as it is constructed.
        /// </summary>
        public ProcessLog()
        {
            Key = DateTime.Now.Compact(true, true, true, true) + "-" + TextUtility.Key().Left(14);
            //
            Flag = 1;
        }

        [Column("stamp_begin", ColumnType.Int64)]
        public long StampBegin { get; set; }

        [Column("stamp_end", ColumnType.Int64)]
        public long StampEnd { get; set; }

        [Column("success", ColumnType.Int64)]
        public int Success { get; set; }

        [Column("message", ColumnType.String)]
        public string Message { get; set; }

        [Caption("线别")]
        [Column("line", ColumnType.String)]
        public string Line { get; set; }

        [Caption("扫描条码")]
        [Column("barcode", ColumnType.String)]
        public string Barcode { get; set; }

        [Caption("虚拟Id")]
        [Column("virtual_id", ColumnType.Int64)]
        public long VirtualId { get; set; }

        /// <summary>
        /// The fields from here on hold the placement result for the barcode, and each is stored as
        /// a 64-bit integer.
        /// </summary>
        [Caption("档位/托盘号")]
        [Column("position", ColumnType.Int64)]
        public long Position { get; set; }

        [Caption("层号")]
        [Column("layer", ColumnType.Int64)]
        public long Layer { get; set; }

        [Caption("包护角")]
        [Column("corner", ColumnType.Int64)]
        public long Corner { get; set; }

        [Caption("旋转")]
        [Column("rotate", ColumnType.Int64)]
        public long Rotate { get; set; }

        [Caption("翻转")]
        [Column("flip", ColumnType.Int64)]
        public long Flip { get; set; }
    }
}
