using System.Collections.Generic;

namespace Tordelio.OBTARO.FormulaEngine.Interfaces
{
    public interface IFormulaEngine
    {
        /// <summary>
        /// By default, evaluation is treated as coming from a stop total.
        /// </summary>
        object EvaluateToObject(string Expression, IDictionary<string, object> context, bool isFromStoptotal = true);
        bool EvaluateToBoolean(string Expression, IDictionary<string, object> context, bool shouldHandleNulls = true);
        decimal EvaluateToDecimal(string Expression, IDictionary<string, object> context, bool isFromStoptotal = true);
        bool IsValid(string expression);
        NullHandlingOptions Options { get; set; }
    }

    /// <summary>
    /// Selects how a missing value is replaced before evaluation; the numeric values 0 to 3
    /// identify the options. The other names are the callers' names for the same options.
    /// </summary>
    public enum NullHandlingOptions
    {
        None = 0,
        NullAsZero = 1,
        Int32MinValue = 2,
        LeaveAsIs = None,
        ReturnZero = NullAsZero,
        DefaultAs0 = NullAsZero,
        UseDefaultValue = NullAsZero,
        /// <summary>
        /// Set on the validation engine, which is called without null handling; the engine replaces
        /// nothing (HandleNulls leaves the context as it is).
        /// </summary>
        ExcludeRecord = 3
    }

    public interface IFormulaEngineFactory
    {
        /// <summary>
        /// Computation and validation engines default to different type codes, 1 and 2.
        /// </summary>
        IFormulaEngine GetComputationEngine(int type = 1);
        IFormulaEngine GetValidationEngine(int type = 2);
    }
}
