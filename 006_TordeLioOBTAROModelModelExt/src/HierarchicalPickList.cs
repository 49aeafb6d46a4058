/*
 * Tree node made of one MetaData parent and a list of child nodes; Children starts null.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class HierarchicalPickList
    {
        public MetaData Parent { get; set; }

        public List<HierarchicalPickList> Children { get; set; }
    }
}
