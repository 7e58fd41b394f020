namespace Application.Mes.Models
{
    /// <summary>
    /// 满托上报：工站与一批条码
    /// </summary>
    public class MesFullTrayRequest
    {
        public string WksId { get; set; }

        public List<string> SerialNbr { get; set; }
    }

    public class MesFullTrayResponse
    {
        public MesFullTrayData Data { get; set; }
    }

    public class MesFullTrayData
    {
        /// <summary>
        /// 托号
        /// </summary>
        public string Pallet_nbr { get; set; }
    }
}
