/*
 * Tests ResultCalcs' statistics on small hand-built point lists, so each expected percentage can
 * be checked by counting points. Threshold results use two illuminance values per point, while the
 * sDA and solar access results use aggregate points carrying hour counts or hourly flags. Each
 * method returns its figures through out parameters and returns false when there are no points.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ThresholdResults;
using Xunit;

namespace LightingAnalysis.Tests
{
    public class ResultCalcsTests
    {
        /// <summary>
        /// Builds one daylighting point per pair, placed at x equal to its index, with the pair's
        /// first value for the first time and the second value for the second time.
        /// </summary>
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

            // With limits 300 and 3000, the first values 100, 500, 5000 and 800 fall below,
            // within, above and within, giving 25/50/25 % of four points; the second values 500,
            // 500, 200 and 4000 give the same split. A point is below or above either time if
            // either value is, so points 1 and 3 are below either, points 3 and 4 above either,
            // and only point 2 is within both.
            Assert.True(ResultCalcs.GetThresholdResults(points, false, 300, 3000,
                out double below1, out double within1, out double above1,
                out double below2, out double within2, out double above2,
                out double belowEither, out double withinBoth, out double aboveEither,
                out double average1, out double average2));

            Assert.Equal((25.0, 50.0, 25.0), (below1, within1, above1));
            Assert.Equal((25.0, 50.0, 25.0), (below2, within2, above2));
            Assert.Equal((50.0, 25.0, 50.0), (belowEither, withinBoth, aboveEither));
            // The averages are plain means: 6400 / 4 and 5200 / 4.
            Assert.Equal(1600.0, average1);
            Assert.Equal(1300.0, average2);
        }

        [Fact]
        public void AutomatedShadesUseTheLowerLimitOnly()
        {
            var points = Points((5000, 100), (800, 4000));

            // With automated shades the upper limit is ignored, so 5000 and 4000 count as within
            // and nothing is above. Only the point (800, 4000) is within both.
            ResultCalcs.GetThresholdResults(points, true, 300, 3000,
                out double below1, out double within1, out double above1,
                out double below2, out double within2, out double above2,
                out _, out double withinBoth, out double aboveEither, out _, out _);

            Assert.Equal((0.0, 100.0, 0.0), (below1, within1, above1));
            Assert.Equal((50.0, 50.0, 0.0), (below2, within2, above2));
            Assert.Equal((50.0, 0.0), (withinBoth, aboveEither));
        }

        static AggregateSDAResultPoint SdaPoint(int x, int sdaHours, int aseHours)
        {
            return new AggregateSDAResultPoint(new XYZ(x, 0, 0)) { HoursSimulated = 3650, HoursAboveSDAThreshold = sdaHours, HoursAboveASEThreshold = aseHours };
        }

        [Fact]
        public void RoomSdaPassAseFailAndBothPassFollowTheRunSettings()
        {
            // sDA: >= 50 % of hours (1825 of 3650 passes); ASE: fails from 250 of 3650 hours on
            var points = new List<ResultPointBase> { SdaPoint(0, 2000, 100), SdaPoint(1, 1825, 250), SdaPoint(2, 1000, 0), SdaPoint(3, 3000, 249) };

            Assert.True(ResultCalcs.GetSDARoomThresholdResults(points, out int sda, out int ase, out int both, new SDAResultSettings(50, 250, 10)));
            Assert.Equal((75, 25, 0), (sda, ase, both));          // ASE fails on 25 % > 10 % of the area: nothing passes both

            ResultCalcs.GetSDARoomThresholdResults(points, out sda, out ase, out both, new SDAResultSettings(50, 250, 25));
            Assert.Equal((75, 25, 75), (sda, ase, both));         // 25 % <= 25 %: both = the sDA share

            // For the third settings, 60 % of 3650 is 2190 hours, which only the 3000-hour point
            // reaches. ASE now fails from 100 hours, so the points with 100, 250 and 249 hours
            // fail. An ASE share of 75 % is within 80 %, so the both share equals the 25 % sDA
            // share.
            ResultCalcs.GetSDARoomThresholdResults(points, out sda, out ase, out both, new SDAResultSettings(60, 100, 80));
            Assert.Equal((25, 75, 25), (sda, ase, both));         // the points take the run's thresholds, not their defaults
        }

        [Fact]
        public void RoomSolarAccessCountsTheHoursAnyPointIsSunlit()
        {
            var a = new AggregateResultPoint(new XYZ(0, 0, 0));
            var b = new AggregateResultPoint(new XYZ(1, 0, 0));
            bool[] hoursA = { true, false, false, true, false }, hoursB = { false, false, true, true, false };
            for (int h = 0; h < 5; h++) { a.SetHour(h, hoursA[h]); b.SetHour(h, hoursB[h]); }

            // Hours 0, 2 and 3 are sunlit at one point or both; hour 3 counts once.
            Assert.True(ResultCalcs.GetSolarAccessRoomThresholdResults(new List<ResultPointBase> { a, b }, out int hours));
            Assert.Equal(3, hours);
            Assert.False(ResultCalcs.GetSolarAccessRoomThresholdResults(new List<ResultPointBase>(), out hours));
            Assert.Equal(0, hours);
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
