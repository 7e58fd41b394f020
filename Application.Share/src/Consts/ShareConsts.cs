namespace Application.Share.Consts
{
    public static class ShareConsts
    {
        /// <summary>
        /// 未分配档位（档位号从 1 开始）
        /// </summary>
        public const int NoneTrayNo = 0;
    }
}
