/*
 * Response of the MES feedback call: status, message and data.
 */
namespace Prirelin.Wpf.Barcodes.Models
{
    /// <summary>
    /// mesfeedback返回类
    /// </summary>
    public class MesFeedbackRsp
    {
        public int status { get; set; }
        public string msg { get; set; }
        public string data { get; set; }
    }
}
