namespace Prirelin.Wpf.Barcodes.EntityHelper.DtoBase
{
    /// <summary>
    /// 定义所有DTO的类的基类
    /// </summary>
    public abstract class BasicDto
    {
    }
}
