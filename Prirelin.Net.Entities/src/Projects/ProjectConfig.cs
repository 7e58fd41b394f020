/*
 * Holds one project's whole line setup as a single SqlSugar row. Three child lists (flow-line
 * nodes, grading trays and per-layer recipes) load through navigation properties that match a
 * child column against this row's primary key. The scalar columns group by device: MES endpoints,
 * the barcode scanner, the flow-line PLC and its register addresses, up to two grading PLCs,
 * side-mode flags and cameras. Strings are nullable and, having no Length, take the 191-character
 * default set in MigrationDb. Every bool, int, short and uint column is non-nullable, and
 * BarcodeLength is the only nullable number.
 */
using System.Collections.Generic;
using Prirelin.Net.Entities.Ingredients;
using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Net.Entities.Projects
{
    /// <summary>
    /// 项目配置: one project's settings. The names match Application.Config's ProjectConfigModel, which Mapster maps to
    /// and from by name; the enabled project is the one the line runs. DataWriteFailedCount and
    /// DataWriteFailedDelayMs are uint as Application reads them; the Camera settings are read by Hardware.PhotoMachine only.
    /// </summary>
    [EntityOrm]
    public class ProjectConfig : EntityBaseExt
    {
        [SugarColumn(IsNullable = true)]
        public string? ProjectName { get; set; }

        /// <summary>
        /// The column itself places no limit on how many rows are enabled at once.
        /// </summary>
        public bool IsEnabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Line { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Wks { get; set; }

        /// <summary>
        /// MES request and feedback are switched separately, each with its own URL below.
        /// </summary>
        public bool MesRequestEnabled { get; set; }

        public bool MesFeedbackEnabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? MesRequestUrl { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? MesFeedbackUrl { get; set; }

        public bool ScannerEnabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? ScannerIp { get; set; }

        /// <summary>
        /// Stored as an int, so values outside the 0 to 65535 port range are not refused here; the
        /// same holds for the other port columns.
        /// </summary>
        public int ScannerPort { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? ScannerCmd { get; set; }

        public int ScannerTimeout { get; set; }

        public int ScannerTrialCount { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? BarcodeAddress { get; set; }

        /// <summary>
        /// Unlike the other numbers this one is nullable, so an unset length stays null rather than
        /// 0.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public ushort? BarcodeLength { get; set; }

        public bool AngleEnabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? AngleOkCmd { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? AngleNgCmd { get; set; }

        public bool FlipEnabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FlipOkCmd { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FlipNgCmd { get; set; }

        public bool RotateEnabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? RotateLeftCmd { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? RotateRightCmd { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? RotateNgCmd { get; set; }

        public bool FlowLineDeviceEnabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FlowLineDeviceIp { get; set; }

        /// <summary>
        /// Each PLC address column is free text; nothing here checks its format.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? FLVirIdAddr { get; set; }

        public int FlowLineDevicePort { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FLInpositionAddr { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FLHbAddr { get; set; }

        public int FLHbInterval { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FLTrayNoAddr { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FLLayerAddr { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FLAngleAddr { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FLFlipAddr { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FLRotateAddr { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FLFeedbackAddr { get; set; }

        public bool FLFeedbackEnabled { get; set; }

        /// <summary>
        /// Stored as its own column, not computed from the FlowLinePositions list, so changing one
        /// does not change the other.
        /// </summary>
        public int FlowLinePositionsCount { get; set; }

        /// <summary>
        /// 流水线节点; filled by Includes, saved by InsertNav/UpdateNav.
        /// </summary>
        [Navigate(NavigateType.OneToMany, nameof(FlowLinePosition.ProjectConfigId))]
        public List<FlowLinePosition>? FlowLinePositions { get; set; }

        public bool GradingDeviceEnabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? GradingDeviceIp { get; set; }

        public int GradingDevicePort { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? GradingHbAddr { get; set; }

        public int GradingHbInterval { get; set; }

        /// <summary>
        /// Independent of the GradingTrays list's length; neither updates the other.
        /// </summary>
        public int MaxTrays { get; set; }

        /// <summary>
        /// 分档机1的挡位 (DeviceIndex 1); filled by Includes, saved by InsertNav/UpdateNav.
        /// </summary>
        [Navigate(NavigateType.OneToMany, nameof(GradingTray.ProjectConfigId))]
        public List<GradingTray>? GradingTrays { get; set; }

        public int MaxLayers { get; set; }

        /// <summary>
        /// 每层的配方; filled by Includes, saved by InsertNav/UpdateNav.
        /// </summary>
        [Navigate(NavigateType.OneToMany, nameof(Ingredient.ProjectId))]
        public List<Ingredient>? Ingredients { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FlowLineDeviceType { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? GradingDeviceType { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FlowLineDeviceName { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? GradingDeviceName { get; set; }

        /// <summary>
        /// Signed, unlike the uint DataWriteFailedCount pair below, so a negative value can be
        /// stored.
        /// </summary>
        public int LayerFailedCount { get; set; }

        public int LayerFailedDelayMs { get; set; }

        public int GradingCount { get; set; }

        /// <summary>
        /// The second grading device has its own address, port and heartbeat address, but no
        /// heartbeat interval column.
        /// </summary>
        public bool GradingDevice2Enabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? GradingDevice2Ip { get; set; }

        public int GradingDevice2Port { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Grading2HbAddr { get; set; }

        public int MaxTrays2 { get; set; }

        /// <summary>
        /// 分档机2的挡位 (DeviceIndex 2); filled by Includes, saved by InsertNav/UpdateNav.
        /// </summary>
        [Navigate(NavigateType.OneToMany, nameof(GradingTray.ProjectConfigId))]
        public List<GradingTray>? Grading2Trays { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? GradingDevice2Name { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? GradingDevice2Type { get; set; }

        public int Grading2Count { get; set; }

        /// <summary>
        /// A signed 16-bit value, so it holds -32768 to 32767 and may be negative; the two grading
        /// offsets share this range.
        /// </summary>
        public short FlowLineAddrOffset { get; set; }

        public short GradingAddrOffset { get; set; }

        public short Grading2AddrOffset { get; set; }

        /// <summary>
        /// Free text: nothing here limits which endian names are stored.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? FlowLineEndianType { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? GradingEndianType { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Grading2EndianType { get; set; }

        /// <summary>
        /// These are separate bools, so the column types do not make NormalMode and MulSideMode
        /// exclusive of each other.
        /// </summary>
        public bool NormalMode { get; set; }

        public bool MulSideMode { get; set; }

        public bool MainASide { get; set; }

        public bool MainBSide { get; set; }

        /// <summary>
        /// Unsigned, so a side quantity can never be stored as negative; 0 is allowed.
        /// </summary>
        public uint ASideQty { get; set; }

        public uint BSideQty { get; set; }

        /// <summary>
        /// Both are unsigned, so 0 is the smallest count and delay that can be stored.
        /// </summary>
        public uint DataWriteFailedCount { get; set; }

        public uint DataWriteFailedDelayMs { get; set; }

        public bool VirIdEnabled { get; set; }

        public bool QueueGradingEnabled { get; set; }

        public bool BarcodeCheckFlag { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? WksId { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? FullTrayRequestUrl { get; set; }

        /// <summary>
        /// The flag and FullTrayRequestUrl are independent columns, so a set flag with a null URL
        /// can be stored.
        /// </summary>
        public bool FullTrayRequestFlag { get; set; }

        public bool ReverseString { get; set; }

        public bool Camera1Enabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Camera1Name { get; set; }

        public bool Camera2Enabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Camera2Name { get; set; }

        public bool Camera3Enabled { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Camera3Name { get; set; }

        /// <summary>
        /// Only camera 1 has width and height columns.
        /// </summary>
        public int Camera1Width { get; set; }

        public int Camera1Height { get; set; }
    }
}
