/*
 * Pairs a nullable metadata id, name and display name with the MetaData object they describe.
 */
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class PickList
    {
        public long? MetaDataID { get; set; }

        public string MetaDataName { get; set; }

        public string DisplayName { get; set; }

        public MetaData PickLists { get; set; }
    }
}
