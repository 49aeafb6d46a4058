using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;

namespace TordeLio.OBTARO.DAL.Impls
{
    /// <summary>
    /// Reads the orifice correction factor table.
    /// </summary>
    public class OrificeCorrectionDAL : IOrificeCorrectionDAL
    {
        /// <summary>
        /// The first row whose pipe size, plate size, gas density, flowing temperature, PSIG and
        /// DIFF equal those of obj; a null value on obj matches any. Null when no row matches.
        /// </summary>
        public OrificeCorrectionFactor GetMatchingRow(OrificeCorrectionFactor obj)
        {
            using (mainEntities ctx = new mainEntities())
            {
                return ctx.OrificeCorrectionFactor.FirstOrDefault(x => (obj.PipeSize == null || x.PipeSize == obj.PipeSize)
                                                                    && (obj.PlateSize == null || x.PlateSize == obj.PlateSize)
                                                                    && (obj.GasDensity == null || x.GasDensity == obj.GasDensity)
                                                                    && (obj.FlowingTemp == null || x.FlowingTemp == obj.FlowingTemp)
                                                                    && (obj.PSIG == null || x.PSIG == obj.PSIG)
                                                                    && (obj.DIFF == null || x.DIFF == obj.DIFF));
            }
        }

        public IEnumerable<OrificeCorrectionFactor> GetAll()
        {
            using (mainEntities ctx = new mainEntities())
            {
                return ctx.OrificeCorrectionFactor.ToList();
            }
        }
    }
}
