/*
 * Carries a module-in-position flag and a barcode together; the constructor sets both, and both
 * stay writable afterwards.
 */
namespace Application.FlowLine.Interfaces.Dtos
{
    public class LineStateDto
    {
    
        public LineStateDto(bool moduleInPosition, string barcode)
        {
            ModuleInPosition = moduleInPosition;
            Barcode = barcode;
        }

        /// <summary>
        /// 模块位置
        /// </summary>
        public bool ModuleInPosition { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string Barcode { get; set; }
    }
}
