namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Converts sizes between binary units, 1 GB being 1024 MB and 1 MB 1024 * 1024 bytes.
    /// </summary>
    public static class FileSizeConvertor
    {
        public static double ConvertByteToGB(long bytes)
        {
            return bytes / (1024.0 * 1024.0 * 1024.0);
        }

        public static double ConvertMBToGB(double megabytes)
        {
            return megabytes / 1024.0;
        }
    }
}
