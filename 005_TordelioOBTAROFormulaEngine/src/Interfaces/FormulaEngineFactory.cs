/*
 * Returns a new computation or validation engine on each call; the type argument does not affect
 * which class is built.
 */
using Tordelio.OBTARO.FormulaEngine.Impl;



namespace Tordelio.OBTARO.FormulaEngine.Interfaces

{
    public class FormulaEngineFactory : IFormulaEngineFactory

    {

        public IFormulaEngine GetComputationEngine(int type)

        {

            return new ComputationFormulaEngine();

        }



        public IFormulaEngine GetValidationEngine(int type)

        {

            return new ValidationFormulaEngine();

        }

    }

}
