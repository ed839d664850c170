using System.Collections.Generic;
using Autodesk.Revit.DB;
using ThresholdResults;
using Xunit;

namespace LightingAnalysis.Tests
{
    public class ResultCalcsTests
    {
        static IList<ResultPointBase> Points(params (double am, double pm)[] values)
        {
            var list = new List<ResultPointBase>();
            for (int i = 0; i < values.Length; i++)
                list.Add(new DaylightingResultPoint(new XYZ(i, 0, 0), values[i].am, values[i].pm));
            return list;
        }

        [Fact]
        public void PointsAreClassedBelowWithinAndAboveTheThresholds()
        {
            var points = Points((100, 500), (500, 500), (5000, 200), (800, 4000));

            Assert.True(ResultCalcs.GetThresholdResults(points, false, 300, 3000,
                out double below1, out double within1, out double above1,
                out double below2, out double within2, out double above2,
                out double belowEither, out double withinBoth, out double aboveEither,
                out double average1, out double average2));

            Assert.Equal((25.0, 50.0, 25.0), (below1, within1, above1));
            Assert.Equal((25.0, 50.0, 25.0), (below2, within2, above2));
            Assert.Equal((50.0, 25.0, 50.0), (belowEither, withinBoth, aboveEither));
            Assert.Equal(1600.0, average1);
            Assert.Equal(1300.0, average2);
        }

        [Fact]
        public void AutomatedShadesUseTheLowerLimitOnly()
        {
            var points = Points((5000, 100), (800, 4000));

            ResultCalcs.GetThresholdResults(points, true, 300, 3000,
                out double below1, out double within1, out double above1,
                out double below2, out double within2, out double above2,
                out _, out double withinBoth, out double aboveEither, out _, out _);

            Assert.Equal((0.0, 100.0, 0.0), (below1, within1, above1));
            Assert.Equal((50.0, 50.0, 0.0), (below2, within2, above2));
            Assert.Equal((50.0, 0.0), (withinBoth, aboveEither));
        }

        [Fact]
        public void NoPointsGiveNoResult()
        {
            Assert.False(ResultCalcs.GetThresholdResults(new List<ResultPointBase>(), false, 300, 3000,
                out double below1, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _));
            Assert.Equal(-1, below1);
        }
    }
}
