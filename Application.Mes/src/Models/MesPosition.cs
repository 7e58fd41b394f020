namespace Application.Mes.Models
{
    /// <summary>
    /// 档位信息；名称即 MES 接口的字段名
    /// </summary>
    public class MesPosition
    {
        public string position { get; set; }

        public int quantity { get; set; }

        public bool isfull { get; set; }
    }
}
