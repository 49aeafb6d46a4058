/*
 * Holds two day counts as plain settable integers with no defaults.
 */
namespace TordeLio.OBTARO.DataEntities
{
    public class AppConfig
    {
        public int NoOfDisplayDays { get; set; }
        public int NoOfEditableDays { get; set; }
    }
}
