/*
 * Keeps, for one analysis point, how many hours passed or failed a threshold, as two running
 * counts and one bit per hour index. Results arrive either hour by hour through SetHour, which
 * updates the bits and the counts together, or as a whole BitArray through SetPassingHours, which
 * recounts only the passing hours. After SetPassingHours, call SetTotalHours to derive the failing
 * count. Static helpers turn the bits into a '0'/'1' string and back.
 */
using System.Collections;
using System.Linq;
using Autodesk.Revit.DB;

namespace ThresholdResults
{
    public class AggregateResultPoint : ResultPointBase
    {
        // result
        private int hoursBelowThreshold;

        private int hoursAboveThreshold;

        /// <summary>
        /// Starts with two false bits, and SetHour grows it when it needs more.
        /// </summary>
        private BitArray passinghours = new BitArray(2);

        public AggregateResultPoint(XYZ point)
            : base(point)
        {

        }

        public int HoursBelowThreshold
        {
            get { return hoursBelowThreshold; }
            set { hoursBelowThreshold = value; }
        }

        [DisplayAVF(Display3d = true, DisplayPlanA = true)]
        public int HoursAboveThreshold
        {
            get { return hoursAboveThreshold; }
            set { hoursAboveThreshold = value; }
        }

        public void SetHour(int hour, bool passed)
        {
            // Raising Length pads the new bits with false. For example, hour 5 on a length-2 array
            // gives length 6, with bits 2 to 4 left false.
            if (hour >= passinghours.Length)
            {
                passinghours.Length = hour + 1;
            }

            passinghours.Set(hour, passed);

            // Each call adds to a counter even if this hour was already recorded, so setting the
            // same hour again counts it twice.
            if (passed)
            {
                HoursAboveThreshold++;
            }
            else
            {
                HoursBelowThreshold++;
            }
        }

        public BitArray PassingHours
        {
            get { return passinghours; }
        }

        public void SetPassingHours(BitArray hours)
        {
            // The array is stored by reference, not copied, and HoursBelowThreshold keeps its old
            // value.
            passinghours = hours;
            HoursAboveThreshold = GetNumberOfPassingHours(hours);
        }

        public int GetTotalHours()
        {
            return HoursBelowThreshold + HoursAboveThreshold;
        }

        public void SetTotalHours(int totalHours)
        {
            // Relies on HoursAboveThreshold already being current. For example, 10 total hours
            // with 7 passing gives 3 below.
            HoursBelowThreshold = totalHours - HoursAboveThreshold;
        }

        public double GetPercentBelowThreshold()
        {
            double percent = 0.0;
            percent = (double)HoursBelowThreshold / GetTotalHours();
            return percent;
        }

        public double GetPercentAboveThreshold()
        {
            double percent = 0.0;
            percent = (double)HoursAboveThreshold / GetTotalHours();
            return percent;
        }

        public static int GetNumberOfPassingHours(BitArray bits)
        {
            // Counts the true bits. For example, bits parsed from "1011" give 3.
            int count = bits.Cast<bool>().Where(m => m).Count();
            return count;
        }

        public static string GetStringFromBitArray(BitArray bits)
        {
            var sb = new System.Text.StringBuilder();

            for (int i = 0; i < bits.Count; i++)
            {
                char c = bits[i] ? '1' : '0';
                sb.Append(c);
            }

            return sb.ToString();
        }

        public static BitArray GetBitArrayFromString(string stringBits)
        {
            BitArray bits = new BitArray(stringBits.Length);
            for (int i = 0; i < stringBits.Length; i++)
            {
                // Any character other than '1' becomes false, so the string length alone sets the
                // array length.
                if (stringBits[i] == '1')
                {
                    bits.Set(i, true);
                }
                else
                {
                    bits.Set(i, false);
                }
            }



            return bits;
        }

    }
}
