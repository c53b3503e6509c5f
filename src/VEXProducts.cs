namespace winVEXOSUtil
{
    /// <summary>
    /// The product code of a brain names its folder on the firmware server.
    /// </summary>
    public static class VEXProducts
    {
        public static string GetProdCode(int productId, int hardwareVersion)
        {
            return hardwareVersion == 2 ? "IQ2" : "IQ";
        }
    }
}
