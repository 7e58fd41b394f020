namespace Application.Mes.Models
{
    /// <summary>
    /// MES 分档请求的返回；status 为 1 表示成功
    /// </summary>
    public class MesResponse
    {
        public int status { get; set; }

        public string msg { get; set; }

        public MesResponseData data { get; set; }
    }

    public class MesResponseData
    {
        /// <summary>
        /// 可去的档位号
        /// </summary>
        public List<string> sep_pos_list { get; set; }

        /// <summary>
        /// 组件功率
        /// </summary>
        public string mod_power { get; set; }

        /// <summary>
        /// 附加信息，含 "工单:..."
        /// </summary>
        public string msg { get; set; }
    }
}
