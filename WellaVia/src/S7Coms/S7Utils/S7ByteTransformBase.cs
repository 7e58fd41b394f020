using WellaVia.Cores;

namespace WellaVia.S7Coms.S7Utils
{
    /// <summary>
    /// S7的字节转换：按字节寻址，数据高字节在前（EndianType由型号决定）
    /// </summary>
    public class S7ByteTransformBase : ByteTransformBase
    {
    }
}
