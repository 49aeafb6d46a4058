/*
 * Exercises the formula engines the factory hands out. A computation engine turns a formula over
 * named values into a decimal, a validation engine turns one into a boolean, and bad formulas
 * surface as a plain Exception whose message starts with Engine:. Each test asks the factory for a
 * fresh engine and passes the values as a dictionary keyed by name.
 */
using System;
using System.Collections.Generic;
using Tordelio.OBTARO.FormulaEngine.Interfaces;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    public class FormulaEngineTests
    {
        private readonly IFormulaEngineFactory factory = new FormulaEngineFactory();

        [Fact]
        public void ComputesFormulaOverGivenValues()
        {
            var engine = factory.GetComputationEngine(1);
            var values = new Dictionary<string, object> { { "Tank_Level", 2m }, { "Tank_Factor", 3.5m } };
            // The values dictionary spells [Tank].Level as Tank_Level and [Tank].Factor as
            // Tank_Factor; with 2 and 3.5, 2 * 3.5 + 1 gives 8.
            Assert.Equal(8m, engine.EvaluateToDecimal("[Tank].Level * [Tank].Factor + 1", values));
            Assert.Equal(5m, engine.EvaluateToDecimal("[Tank].Level + [Tank].LevelMax", new Dictionary<string, object> { { "Tank_Level", 2m }, { "Tank_LevelMax", 3m } }));
            // The production functions the engine offers are dispatched to their own code.
            Assert.Equal(4m, engine.EvaluateToDecimal("OilGaugeVolume([Tank].Level, 1) + WaterProduction([Tank].Factor, 0.5)", values));

            // The stop-total option names join the engine's own: a missing value counts as 0.
            engine.Options = NullHandlingOptions.ReturnZero;
            // With ReturnZero set, the null value of a is taken as 0, so 0 * 2 + 1 gives 1.
            Assert.Equal(1m, engine.EvaluateToDecimal("[a] * 2 + 1", new Dictionary<string, object> { { "a", null } }));
        }

        [Fact]
        public void ValidatesFormulaOverGivenValues()
        {
            var engine = factory.GetValidationEngine(2);
            Assert.False(engine.EvaluateToBoolean("[level] >= 10", new Dictionary<string, object> { { "level", 5m } }));
            Assert.True(engine.EvaluateToBoolean("[level] >= 10", new Dictionary<string, object> { { "level", 15m } }));
            Assert.True(engine.EvaluateToBoolean("[level] > 5 && [level] < 20", new Dictionary<string, object> { { "level", 15m } }));
            // Both functions get a literal null as their second argument, and the && needs each to
            // hold for the whole formula to be true.
            Assert.True(engine.EvaluateToBoolean("Downtime([level], null) && DowntimeReason([code], null)", new Dictionary<string, object> { { "level", 15m }, { "code", 6m } }));
        }

        [Fact]
        public void RejectsInvalidFormulas()
        {
            var engine = factory.GetComputationEngine(1);
            var values = new Dictionary<string, object> { { "a", 1m } };
            // Assert.Throws requires exactly Exception, not a subclass, so both failures must be
            // thrown as the base type.
            var unknown = Assert.Throws<Exception>(() => engine.EvaluateToDecimal("Nonsense([a])", values));
            Assert.StartsWith("Engine: Unsupported function", unknown.Message);
            Assert.Equal("Engine: Empty Expression Exception", Assert.Throws<Exception>(() => engine.EvaluateToDecimal("", values)).Message);
        }
    }
}
