using Prirelin.Net.Repositories;
using CommunityToolkit.Mvvm.ComponentModel;
using SqlSugar;

namespace Prirelin.Wpf.Barcodes.Domains
{
    /// <summary>
    /// 项目配置
    /// </summary>
    [SugarTable("barcode_project_config", TableDescription = "项目配置")]
    [EntityOrm]
    public class ProjectConfig : EntityBaseExt
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? ProjectName { get; set; }


        /// <summary>
        /// 工段
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Wks { get; set; }



        /// <summary>
        /// PLC IP地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? PlcIp { get; set; }

        /// <summary>
        /// PLC端口号
        /// </summary>
        [SugarColumn]
        public int PlcPort { get; set; }

        /// <summary>
        /// 入料激光到位
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? InpositionAddress { get; set; }

        /// <summary>
        /// 入料放行
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? ReleaseAddress { get; set; }

        /// <summary>
        /// 入料激光到位是否是布尔
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool? InpositionAddressIsBool { get; set; }


        /// <summary>
        /// 入料激光触发值
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? InpositionVal { get; set; }


        /// <summary>
        /// 入料放行是否是布尔
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool? ReleaseAddressIsBool { get; set; }


        /// <summary>
        /// 入料放行触发值
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? ReleaseVal { get; set; }


        #region 相机1 
        /// <summary>
        /// 相机扫码次数
        /// </summary>
        [SugarColumn]
        public int ScannerTrial { get; set; }

        /// <summary>
        /// 相机扫码超时时间
        /// </summary>
        [SugarColumn]
        public int ScannerTimeout { get; set; }

        /// <summary>
        /// 相机1IP地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner1Ip { get; set; }

        /// <summary>
        /// 相机1监听端口号
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? Scanner1Port { get; set; }

        /// <summary>
        /// 相机1控制指令
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner1TriggerCommand { get; set; }

        /// <summary>
        /// 相机1触发地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner1Address { get; set; }

        /// <summary>
        /// 相机1一维码长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? Barcode1Length { get; set; }

        #endregion


        #region 相机2 

        /// <summary>
        /// 相机2IP地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner2Ip { get; set; }

        /// <summary>
        /// 相机2监听端口号
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? Scanner2Port { get; set; }

        /// <summary>
        /// 相机2控制指令
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner2TriggerCommand { get; set; }

        /// <summary>
        /// 相机2触发地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner2Address { get; set; }

        /// <summary>
        /// 相机2一维码长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? Barcode2Length { get; set; }

        /// <summary>
        /// 相机2是否开启
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool? Scanner2Enabled { get; set; }
        #endregion

        #region 相机3 

        /// <summary>
        /// 相机3IP地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner3Ip { get; set; }

        /// <summary>
        /// 相机3监听端口号
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? Scanner3Port { get; set; }

        /// <summary>
        /// 相机3控制指令
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner3TriggerCommand { get; set; }

        /// <summary>
        /// 相机3触发地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Scanner3Address { get; set; }

        /// <summary>
        /// 相机3一维码长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? Barcode3Length { get; set; }

        /// <summary>
        /// 相机3是否开启
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool? Scanner3Enabled { get; set; }

        /// <summary>
        /// MES地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? MesUrl { get; set; }
        #endregion

        #region 保密相机 

        /// <summary>
        /// 保密相机是否开启
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool? Scanner4Enabled { get; set; }


        /// <summary>
        /// 保密相机IP地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? SecurityScannerIp { get; set; }

        /// <summary>
        /// 保密相机监听端口号
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? SecurityScannerPort { get; set; }

        /// <summary>
        /// 保密相机控制指令
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? SecurityScannerTriggerCommand { get; set; }

        /// <summary>
        /// 保密相机触发地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? SecurityScannerAddress { get; set; }

        /// <summary>
        /// 保密相机一维码长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? Barcode4Length { get; set; }

        /// <summary>
        /// 工站异常复位
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool? InpositionReset { get; set; }

        /// <summary>
        /// PLC接收条码
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool? IsBarcodeInPlc { get; set; }

        #endregion

        /// <summary>
        /// 大小端
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? EndienType { get; set; }

        /// <summary>
        /// 偏移量
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? OffsetAddress { get; set; }


        /// <summary>
        /// 是否字符串反转
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool? IsReverseString { get; set; }


        /// <summary>
        /// 从站地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? SlaveAddress { get; set; }


        /// <summary>
        /// PLC协议类型
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? PlcProtoType { get; set; }


        /// <summary>
        /// 字符串1长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? BarcodeString1Length { get; set; }


        /// <summary>
        /// 字符串2长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? BarcodeString2Length { get; set; }


        /// <summary>
        /// 字符串3长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? BarcodeString3Length { get; set; }


        /// <summary>
        /// 字符串4长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? BarcodeString4Length { get; set; }


        /// <summary>
        /// 分档放行模式
        /// </summary>
        [SugarColumn(ColumnDataType = "int", DefaultValue = "0")]
        public bool IsReleaseByGrading { get; set; }
    }
}
