/*
 * Request body for MES feedback: a workstation id, result, security code, defect info and a list
 * of serial numbers.
 */
using System.Collections.Generic;

namespace Prirelin.Wpf.Barcodes.Models
{
    /// <summary>
    /// mesfeedback请求类
    /// </summary>
    public class MesFeedbackReq
    {
        public string wks_id { get; set; }
        public string result { get; set; }
        public string SecurityCode { get; set; }
        public string defectInfo { get; set; }
        /// <summary>
        /// Starts empty, so serials can be added without a null check.
        /// </summary>
        public List<SerialNbrs> serialNbrs { get; set; } = new List<SerialNbrs>();
    }

    /// <summary>
    /// Wraps each serial so it is sent as an object with a serialNbr field.
    /// </summary>
    public class SerialNbrs
    {
        public string serialNbr { get; set; }
    }
}
