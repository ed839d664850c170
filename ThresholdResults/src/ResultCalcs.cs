/*
 * Turns per-point daylighting simulation results into room-level figures: how many points fall
 * below, within or above an illuminance range for two readings, their clipped averages, how many
 * hours pass solar access, and the share of points passing sDA or failing ASE. Each public entry
 * method checks that the point list is non-null and non-empty and sets its outputs to default
 * values. It then hands the list to a private aggregator that casts every element to the concrete
 * point type it needs. ResultPointBase stores a grid location and compares or equates points by
 * near-equal location.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ThresholdResults
{
    public class ResultCalcs
    {
        public static double aSEIllThreshFactor = 7.8;

        /// <summary>
        /// Returns false and leaves every output at -1 when the list is null or empty, and true
        /// otherwise. A negative upperclip means the averages are not clipped.
        /// </summary>
        public static bool GetThresholdResults(IList<ResultPointBase> resultPoints, bool automatedShades,
            double minThreshold, double maxThreshold,
            out double percentBelowHr1, out double percentWithinHr1, out double percentAboveHr1,
            out double percentBelowHr2, out double percentWithinHr2, out double percentAboveHr2,
            out double percentBelowEither, out double percentWithinBoth, out double percentAboveEither,
            out double average1, out double average2, double upperclip = -1)
        {
            bool retVal = false;
            percentBelowHr1 = percentWithinHr1 = percentAboveHr1 = percentBelowHr2 = percentWithinHr2 =
                percentAboveHr2 = percentBelowEither = percentWithinBoth = percentAboveEither = -1;
            average1 = average2 = -1;
            if (null != resultPoints && resultPoints.Count > 0)
            {
                retVal = true;
                var forceAllBelowThreshold = false;
                // Thresholds closer than 0.01 apart are treated as a lower limit only, so any
                // value at or above minThreshold counts as within. For example, min 300 and max
                // 300.005 give forceAllBelowThreshold true. Automated shades force the same mode.
                if (Math.Abs(maxThreshold - minThreshold) < 0.01)
                {
                    forceAllBelowThreshold = true;
                }
                else
                {
                    forceAllBelowThreshold = automatedShades;
                }
                GetLeedPointResults(resultPoints, forceAllBelowThreshold, minThreshold, maxThreshold, out percentBelowHr1, out percentWithinHr1, out percentAboveHr1,
                                    out percentBelowHr2, out percentWithinHr2, out percentAboveHr2, out percentBelowEither, out percentWithinBoth, out percentAboveEither,
                                    out average1, out average2, upperclip);
            }
            return retVal;
        }

        /// <summary>
        /// Returns false with numHoursPassed at 0 for a null or empty list.
        /// </summary>
        public static bool GetSolarAccessRoomThresholdResults(IList<ResultPointBase> resultPoints, out int numHoursPassed)
        {
            bool retVal = false;
            numHoursPassed = 0;
            if (null != resultPoints && resultPoints.Count > 0)
            {
                retVal = true;
                GetSolarAccessPointResults(resultPoints, out numHoursPassed);
            }
            return retVal;
        }

        public static bool GetSDARoomThresholdResults(IList<ResultPointBase> resultPoints, out int percentSDApass, out int percentASEfail, out int percentBothpass, SDAResultSettings sdaSettings)
        {
            bool retVal = false;
            percentSDApass = percentASEfail = percentBothpass = 0;
            if (null != resultPoints && resultPoints.Count > 0)
            {
                retVal = true;
                GetSDAPointResults(resultPoints, out percentSDApass, out percentASEfail, sdaSettings);
                // The combined figure keeps the sDA pass percentage only while the ASE failing
                // share stays at or below the settings threshold. For example, sDA 60, ASE fail 8
                // and a threshold of 10 give 60, while an ASE fail of 12 gives 0.
                if (percentASEfail <= sdaSettings.AseAraPctThresh)
                    percentBothpass = percentSDApass;
                else
                    percentBothpass = 0;
            }
            return retVal;
        }

        /// <summary>
        /// The caller guarantees at least one point, so the divisions by numPoints are finite.
        /// Every element must be a DaylightingResultPoint, or the foreach cast throws
        /// InvalidCastException.
        /// </summary>
        private static void GetLeedPointResults(IList<ResultPointBase> roomPoints, bool useLowerLimitOnly,
            double minThreshold, double maxThreshold,
            out double percentBelowHr1, out double percentWithinHr1, out double percentAboveHr1,
            out double percentBelowHr2, out double percentWithinHr2, out double percentAboveHr2,
            out double percentBelowEither, out double percentWithinBoth, out double percentAboveEither,
            out double average1, out double average2, double upperclip = -1)
        {
            int numPoints = roomPoints.Count;

            int numBelowThreshold1 = 0, numWithinThreshold1 = 0, numAboveThreshold1 = 0, numBelowThreshold2 = 0,
                numWithinThreshold2 = 0, numAboveThreshold2 = 0,
                numBelowEither = 0, numWithinBoth = 0, numAboveEither = 0;

            double average1Sum = 0;
            double average2Sum = 0;

            foreach (DaylightingResultPoint point in roomPoints)
            {
                int numBelow1, numWithin1, numAbove1, numBelow2, numWithin2, numAbove2;

                // For classification, a negative Illuminance1 is replaced by Illuminance2. The
                // average below still sums the raw Illuminance1.
                int evalResult1 = CompareToThreshold(useLowerLimitOnly, minThreshold, maxThreshold, out numBelow1, out numWithin1, out numAbove1,
                    point.Illuminance1 < 0 ? point.Illuminance2 : point.Illuminance1);

                int evalResult2 = CompareToThreshold(useLowerLimitOnly, minThreshold, maxThreshold, out numBelow2, out numWithin2, out numAbove2,
                    point.Illuminance2);

                numBelowThreshold1 += numBelow1;
                numWithinThreshold1 += numWithin1;
                numAboveThreshold1 += numAbove1;

                numBelowThreshold2 += numBelow2;
                numWithinThreshold2 += numWithin2;
                numAboveThreshold2 += numAbove2;

                //NOTE:
                // we track number of points which are within both thresholds, above either threshold, and below either
                // threshold.
                numBelowEither += ((evalResult1 == -1 || evalResult2 == -1) ? 1 : 0);
                // A point counts at most once in each combined tally. It can be both below-either
                // and above-either when one reading is low and the other high, so the three
                // combined percentages need not sum to 100.
                numAboveEither += ((evalResult1 == 1 || evalResult2 == 1) ? 1 : 0);
                numWithinBoth += ((evalResult1 == 0 && evalResult2 == 0) ? 1 : 0);

                // A negative upperclip becomes double.MaxValue, which disables clipping. With
                // upperclip 2000, a reading of 3500 adds 2000 to the sum.
                upperclip = upperclip < 0 ? double.MaxValue : upperclip;
                average1Sum += point.Illuminance1 > upperclip ? upperclip : point.Illuminance1;
                average2Sum += point.Illuminance2 > upperclip ? upperclip : point.Illuminance2;
            }

            // Each percentage lies in 0..100, and the three per-reading figures sum to 100.
            percentBelowHr1 = (((double)numBelowThreshold1) / ((double)numPoints)) * 100.0;
            percentWithinHr1 = (((double)numWithinThreshold1) / ((double)numPoints)) * 100.0;
            percentAboveHr1 = (((double)numAboveThreshold1) / ((double)numPoints)) * 100.0;

            percentBelowHr2 = (((double)numBelowThreshold2) / ((double)numPoints)) * 100.0;
            percentWithinHr2 = (((double)numWithinThreshold2) / ((double)numPoints)) * 100.0;
            percentAboveHr2 = (((double)numAboveThreshold2) / ((double)numPoints)) * 100.0;

            percentBelowEither = (((double)numBelowEither) / ((double)numPoints)) * 100.0;
            percentWithinBoth = (((double)numWithinBoth) / ((double)numPoints)) * 100.0;
            percentAboveEither = (((double)numAboveEither) / ((double)numPoints)) * 100.0;

            average1 = average1Sum / numPoints;
            average2 = average2Sum / numPoints;
        }

        /// <summary>
        /// Sets exactly one of the three counters to 1 and returns -1, 0 or 1 to match. Both
        /// boundaries are inclusive: a value equal to minThreshold or maxThreshold is within. With
        /// useLowerLimitOnly, every value at or above minThreshold is within, so numAbove stays 0.
        /// </summary>
        private static int CompareToThreshold(bool useLowerLimitOnly, double minThreshold, double maxThreshold,
            out int numBelow, out int numWithin, out int numAbove,
            double illuminanceVal)
        {
            int retVal = -1;

            numBelow = numWithin = numAbove = 0;

            if (illuminanceVal < minThreshold)
            {
                numBelow++;
                retVal = -1;
            }
            else if (illuminanceVal <= maxThreshold || useLowerLimitOnly)
            {
                numWithin++;
                retVal = 0;
            }
            else
            {
                numAbove++;
                retVal = 1;
            }
            return retVal;
        }

        private static void GetSolarAccessPointResults(IList<ResultPointBase> roomPoints, out int numHoursPassed)
        {
            numHoursPassed = 0;
            if (roomPoints.Count > 0)
            {
                int numPoints = roomPoints.Count;
                // The bit array is sized from the first point's total hours. BitArray.Or throws
                // ArgumentException if any point's PassingHours has a different length.
                AggregateResultPoint firstPoint = roomPoints[0] as AggregateResultPoint;
                int numdaytimehours = firstPoint.GetTotalHours();
                BitArray totalPassingHours = new BitArray(numdaytimehours, false);
                foreach (AggregateResultPoint point in roomPoints)
                {
                    // The OR builds a union, so an hour passes for the room if any single point
                    // passes it.
                    totalPassingHours.Or(point.PassingHours);
                }
                numHoursPassed = AggregateResultPoint.GetNumberOfPassingHours(totalPassingHours);
            }
        }
        /// <summary>
        /// Every element must be an AggregateSDAResultPoint. The settings are applied to each point
        /// before its PassesSDA and PassesASE are read.
        /// </summary>
        private static void GetSDAPointResults(IList<ResultPointBase> roomPoints, out int percentSDApass, out int percentASEfail, SDAResultSettings sdaSettings)
        {
            percentSDApass = 0;
            percentASEfail = 0;
            if (roomPoints.Count > 0)
            {
                int numPoints = roomPoints.Count;
                int numPointsSDApass = 0;
                int numPointsASEfail = 0;
                double sdapct, asepct, asehrs;
                foreach (AggregateSDAResultPoint point in roomPoints)
                {
                    point.InitSettings(sdaSettings);
                    if (true == point.PassesSDA) numPointsSDApass++;
                    if (false == point.PassesASE) numPointsASEfail++;
                    sdapct = ((double)point.HoursAboveSDAThreshold / (double)point.HoursSimulated);
                    asepct = ((double)point.HoursAboveASEThreshold / (double)point.HoursSimulated);
                    asehrs = ((double)point.HoursAboveASEThreshold / 200.0);
                }
                // Convert.ToInt32 rounds to the nearest integer, with ties going to even. For
                // example, 1 of 8 points (12.5) gives 12, and 3 of 8 (37.5) gives 38.
                percentSDApass = Convert.ToInt32((double)numPointsSDApass / (double)numPoints * 100);
                percentASEfail = Convert.ToInt32((double)numPointsASEfail / (double)numPoints * 100);
            }
        }
    }

    /// <summary>
    /// Base class for representing a grid point and surface information.  This class
    /// supports IComparable because we only use a single simulation result per grid (location).
    /// </summary>
    public class ResultPointBase : IComparable
    {
        /// <summary>
        /// This field backs Location. It is the only state used by CompareTo, Equals and
        /// GetHashCode.
        /// </summary>
        private XYZ location;

        public ResultPointBase(XYZ point)
        {
            location = point;
        }

        /// <summary>
        /// Location of the point
        /// </summary>
        public XYZ Location
        {
            get { return location; }
            set { location = value; }
        }

        #region IComparable Members

        /// <summary>
        /// Compare two ResultPoints by location
        /// </summary>
        /// <param name="obj">The ResultPoint to compare to this object.</param>
        /// <returns>0 if the points are equal, 1 if obj is not a ResultPoint, otherwise
        /// returns -1.</returns>
        public int CompareTo(object obj)
        {
            // A null obj also gives 1, because the as-cast yields null. Between two points, the
            // result is only 0 or -1, so it expresses match or no match rather than an ordering.
            int retVal = -1;
            ResultPointBase point = obj as ResultPointBase;
            if (point != null)
            {
                if (Location.IsAlmostEqualTo(point.Location))
                {
                    retVal = 0;
                }
            }
            else
            {
                retVal = 1;
            }
            return retVal;
        }
        #endregion

        public override bool Equals(object obj)
        {
            // Equality requires the same runtime type. A base point and a derived point at the
            // same location are therefore not equal here, even though CompareTo returns 0 for
            // them.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ResultPointBase x = obj as ResultPointBase;
            return Location.IsAlmostEqualTo(x.Location);
        }

        public override int GetHashCode()
        {
            // XOR of the exact coordinate hashes. The hash changes whenever Location is replaced
            // through the setter.
            return Location.X.GetHashCode() ^ Location.Y.GetHashCode() ^ Location.Z.GetHashCode();
        }
    }

}
