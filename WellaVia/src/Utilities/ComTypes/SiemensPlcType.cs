/*
 * PlcDevice builds its Siemens descriptions from these member names.
 */
namespace WellaVia.Utilities.ComTypes
{
    /// <summary>
    /// 西门子PLC型号
    /// </summary>
    public enum SiemensPlcType
    {
        S7200,
        S7200Smart,
        S7300,
        S71200,
        S71500
    }
}
