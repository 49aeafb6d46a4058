/*
 * Plain record of a build version string, download URL and warning count.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using System;

    public class Version
    {
        public long PK { get; set; }
        public string BuildVersion { get; set; }
        public string DownloadURL { get; set; }
        /// <summary>
        /// Not nullable, so an unset UpdateNotifyTime stays at DateTime.MinValue.
        /// </summary>
        public DateTime UpdateNotifyTime { get; set; }
        public long? WarningCount { get; set; }
    }
}
