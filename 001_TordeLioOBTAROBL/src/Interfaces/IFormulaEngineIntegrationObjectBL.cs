/*
 * Declares one check on an AttributeInfo that returns a bool.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// formulaLocation defaults to CommonFormula and allRdngTypeAttrs defaults to null, so a
        /// one-argument call uses both defaults.
        /// </summary>
        bool CheckIfDependentAttribute(AttributeInfo AttrInfo, Enumerations.FormulaLocations formulaLocation = Enumerations.FormulaLocations.CommonFormula, IEnumerable<AttributeInfo> allRdngTypeAttrs = null);
    }
}
