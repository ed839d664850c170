// Stand-in for the climate server's client (ClimateData.ClimateServerUtil). The real server cannot be had
// and there is no network: the weather stations ship as data (stations.csv, embedded: id, name, latitude,
// longitude, time zone; Boston is 53159), and a station's typical-year hourly data are computed:
// - sun position from the day of the year, the hour (middle of the hour, local standard time) and the
//   station's latitude, longitude and time zone (declination 23.45° sin(360°(284+n)/365), equation of time
//   9.87 sin 2B - 7.53 cos B - 1.5 sin B minutes with B = 360°(n-81)/364, hour angle 15° per hour from
//   solar noon);
// - clear sky, sun above the horizon: DNIc = 900 exp(-0.15 / sin(altitude)) W/m², DHIc = 0.1 DNIc;
// - the weather of each day: a clearness c in [0.25, 1] drawn from a fixed hash of the station id and the
//   day of the year (the same every time), DNI = c DNIc, DHI = DHIc + 0.3 (1 - c) DNIc,
//   GHI = DNI sin(altitude) + DHI; all rounded to whole W/m².
// Typical-year data have no year of their own; they are labelled TypicalYear (2010, a common year).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ClimateData
{
    public class ClimateServerUtil
    {
        /// <summary>Which weather quantities a selection of days is ranked by.</summary>
        [Flags]
        public enum WxData
        {
            kDirectNmlIrradiance = 1,
            kDiffuseHrzIrradiance = 2
        }

        /// <summary>The year typical-year data are labelled with.</summary>
        public const int TypicalYear = 2010;

        /// <summary>Luminous efficacy of daylight (lm/W) used to tell dark hours from daylit ones.</summary>
        private const double DaylightEfficacy = 110.0;

        private class Station
        {
            public string Id;
            public string Name;
            public double Latitude;
            public double Longitude;
            public double TimeZone;
        }

        private static List<Station> stations;

        private Station loadedStation;
        /// <summary>The loaded station's 8760 hours: [day of year - 1][hour].</summary>
        private WeatherDataHour[][] hours;

        /// <summary>The id of the station nearest (great-circle distance) to the latitude and longitude (degrees).</summary>
        /// <param name="isTMY">Ask for a station with typical-year data: every shipped station has them.</param>
        public string GetClosestWeatherStationId(double latitude, double longitude, bool isTMY)
        {
            return GetStations().OrderBy(s => DistanceKm(latitude, longitude, s.Latitude, s.Longitude)).First().Id;
        }

        /// <summary>Loads the typical-year data of the station; false when there is no such station.</summary>
        public bool LoadWeatherData(string weatherStationId)
        {
            Station station = GetStations().FirstOrDefault(s => s.Id == (weatherStationId ?? string.Empty).Trim());
            if (station == null)
            {
                return false;
            }
            loadedStation = station;
            hours = new WeatherDataHour[365][];
            for (int day = 0; day < 365; day++)
            {
                hours[day] = new WeatherDataHour[24];
                DateTime date = new DateTime(TypicalYear, 1, 1).AddDays(day);
                double clearness = DayClearness(station.Id, day + 1);
                for (int hour = 0; hour < 24; hour++)
                {
                    hours[day][hour] = ComputeHour(station, date, hour, clearness);
                }
            }
            return true;
        }

        /// <summary>
        /// The clearest hour (highest DNI) at the given hour of the days within 15 days of the date;
        /// false when the sun is down at that hour on all of them.
        /// </summary>
        public bool GetBestDay(DateTime date, int hour, ref WeatherDataHour bestHour)
        {
            int center = DayIndex(date.Month, date.Day);
            WeatherDataHour best = null;
            for (int offset = -15; offset <= 15; offset++)
            {
                WeatherDataHour candidate = GetLoadedHours()[(center + offset + 365) % 365][hour];
                if (candidate.dni > 0 && (best == null || candidate.dni > best.dni))
                {
                    best = candidate;
                }
            }
            if (best == null)
            {
                return false;
            }
            bestHour = best;
            return true;
        }

        /// <summary>The hour as environment time text, "yyyy-MM-dd H:mm:ss".</summary>
        public string GetDateTimeString(WeatherDataHour hour)
        {
            return new DateTime(hour.yr, hour.mo, hour.dy, hour.hd, 0, 0).ToString("yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The loaded station's direct normal irradiance (W/m²) at the date's month, day and hour.</summary>
        public double GetDirectNormalIrradiance(DateTime dateTime)
        {
            return GetLoadedHours()[DayIndex(dateTime.Month, dateTime.Day)][dateTime.Hour].dni;
        }

        /// <summary>
        /// Hours of median-weather days for a spatial daylight autonomy analysis: the year is cut into
        /// numDays equal periods; in each, the days sampleDays long around its middle are ranked by the sum,
        /// over hours startHour to endHour - 1, of the quantities in wxData, and the median day is taken.
        /// Returns its hours startHour to endHour - 1 whose daylight (110 lm/W × GHI) reaches
        /// illuminanceThreshold lux, in date order.
        /// </summary>
        /// <param name="fromStream">Read the daily data from the stream: the stand-in has one data source.</param>
        /// <param name="useSpecialValues">The caller applies its special sky values itself (LightAnalysis.ClimateEnvironmentsAndIdling.cs).</param>
        public IList<WeatherDataHour> GetSpatialDaylightAutonomyMedianWxDaysHours(int numDays, int startHour, int endHour,
            WxData wxData, int sampleDays, bool fromStream, int illuminanceThreshold, bool useSpecialValues)
        {
            List<int> days = new List<int>();
            double period = 365.0 / numDays;
            for (int p = 0; p < numDays; p++)
            {
                int middle = (int)(period * p + period / 2);
                List<int> sample = Enumerable.Range(middle - sampleDays / 2, sampleDays).Select(d => (d + 365) % 365).ToList();
                days.AddRange(MedianDays(sample, 1, startHour, endHour, wxData));
            }
            return DaylitHours(days, startHour, endHour, illuminanceThreshold);
        }

        /// <summary>
        /// Hours of median-weather days per season for a spatial daylight autonomy analysis: the year is cut
        /// into numDays / daysPerQuarter equal periods (four for 20 and 5); in each, its days are ranked by
        /// the sum, over hours startHour to endHour - 1, of the quantities in wxData, and the daysPerQuarter
        /// days around the median are taken. Returns their hours startHour to endHour - 1 whose daylight
        /// (110 lm/W × GHI) reaches illuminanceThreshold lux, in date order.
        /// </summary>
        /// <param name="fromStream">Read the daily data from the stream: the stand-in has one data source.</param>
        public IList<WeatherDataHour> GetSpatialDaylightAutonomyQuadMedWxDaysHours(int numDays, int daysPerQuarter, int startHour,
            int endHour, WxData wxData, bool fromStream, int illuminanceThreshold)
        {
            int periods = Math.Max(1, numDays / Math.Max(1, daysPerQuarter));
            List<int> days = new List<int>();
            for (int p = 0; p < periods; p++)
            {
                int first = 365 * p / periods;
                int last = 365 * (p + 1) / periods;
                days.AddRange(MedianDays(Enumerable.Range(first, last - first).ToList(), daysPerQuarter, startHour, endHour, wxData));
            }
            return DaylitHours(days, startHour, endHour, illuminanceThreshold);
        }

        /// <summary>The count days around the median of the days ranked by their weather, in date order.</summary>
        private List<int> MedianDays(List<int> days, int count, int startHour, int endHour, WxData wxData)
        {
            List<int> ranked = days.OrderBy(d => DailySum(d, startHour, endHour, wxData)).ThenBy(d => d).ToList();
            count = Math.Min(count, ranked.Count);
            int first = Math.Max(0, Math.Min(ranked.Count - count, (ranked.Count - count) / 2));
            return ranked.GetRange(first, count).OrderBy(d => d).ToList();
        }

        private double DailySum(int day, int startHour, int endHour, WxData wxData)
        {
            double sum = 0;
            for (int hour = Math.Max(0, startHour); hour < Math.Min(24, endHour); hour++)
            {
                WeatherDataHour h = GetLoadedHours()[day][hour];
                if ((wxData & WxData.kDirectNmlIrradiance) != 0)
                {
                    sum += h.dni;
                }
                if ((wxData & WxData.kDiffuseHrzIrradiance) != 0)
                {
                    sum += h.dhi;
                }
            }
            return sum;
        }

        private List<WeatherDataHour> DaylitHours(IEnumerable<int> days, int startHour, int endHour, int illuminanceThreshold)
        {
            List<WeatherDataHour> result = new List<WeatherDataHour>();
            foreach (int day in days.OrderBy(d => d))
            {
                for (int hour = Math.Max(0, startHour); hour < Math.Min(24, endHour); hour++)
                {
                    WeatherDataHour h = GetLoadedHours()[day][hour];
                    if (h.ghi > 0 && DaylightEfficacy * h.ghi >= illuminanceThreshold)
                    {
                        result.Add(h);
                    }
                }
            }
            return result;
        }

        private WeatherDataHour[][] GetLoadedHours()
        {
            if (hours == null)
            {
                throw new InvalidOperationException("No weather data loaded: call LoadWeatherData first.");
            }
            return hours;
        }

        /// <summary>0-based day of the typical year; 29 February counts as 28 February.</summary>
        private static int DayIndex(int month, int day)
        {
            if (month == 2 && day == 29)
            {
                day = 28;
            }
            return new DateTime(TypicalYear, month, day).DayOfYear - 1;
        }

        private static WeatherDataHour ComputeHour(Station station, DateTime date, int hour, double clearness)
        {
            int n = date.DayOfYear;
            double declination = 23.45 * Math.Sin(Radians(360.0 * (284 + n) / 365.0));
            double b = Radians(360.0 * (n - 81) / 364.0);
            double equationOfTimeMinutes = 9.87 * Math.Sin(2 * b) - 7.53 * Math.Cos(b) - 1.5 * Math.Sin(b);
            double solarTime = hour + 0.5 + (4.0 * (station.Longitude - 15.0 * station.TimeZone) + equationOfTimeMinutes) / 60.0;
            double hourAngle = 15.0 * (solarTime - 12.0);
            double latitude = Radians(station.Latitude);
            double sinAltitude = Math.Sin(latitude) * Math.Sin(Radians(declination))
                + Math.Cos(latitude) * Math.Cos(Radians(declination)) * Math.Cos(Radians(hourAngle));

            double dni = 0, dhi = 0, ghi = 0;
            if (sinAltitude > 0)
            {
                double clearDni = 900.0 * Math.Exp(-0.15 / sinAltitude);
                double clearDhi = 0.1 * clearDni;
                dni = clearness * clearDni;
                dhi = clearDhi + 0.3 * (1.0 - clearness) * clearDni;
                ghi = dni * sinAltitude + dhi;
            }
            return new WeatherDataHour
            {
                yr = date.Year,
                mo = date.Month,
                dy = date.Day,
                hd = hour,
                dni = Math.Round(dni),
                dhi = Math.Round(dhi),
                ghi = Math.Round(ghi)
            };
        }

        /// <summary>The clearness of a day, in [0.25, 1], from a fixed hash of the station id and the day.</summary>
        private static double DayClearness(string stationId, int dayOfYear)
        {
            uint h = 2166136261;
            foreach (char ch in stationId + "/" + dayOfYear.ToString(CultureInfo.InvariantCulture))
            {
                h = (h ^ ch) * 16777619;
            }
            h ^= h >> 13;
            h *= 0x5bd1e995;
            h ^= h >> 15;
            return 0.25 + 0.75 * (h % 10000) / 9999.0;
        }

        private static double Radians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        private static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = Radians(lat2 - lat1);
            double dLon = Radians(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static List<Station> GetStations()
        {
            if (stations == null)
            {
                List<Station> list = new List<Station>();
                using (Stream stream = typeof(ClimateServerUtil).Assembly.GetManifestResourceStream("ClimateData.stations.csv"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    reader.ReadLine(); // header
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }
                        // id,"name",latitude,longitude,timezone (the name is quoted and may hold commas)
                        int nameStart = line.IndexOf('"');
                        int nameEnd = line.IndexOf('"', nameStart + 1);
                        string[] numbers = line.Substring(nameEnd + 2).Split(',');
                        list.Add(new Station
                        {
                            Id = line.Substring(0, nameStart - 1),
                            Name = line.Substring(nameStart + 1, nameEnd - nameStart - 1),
                            Latitude = double.Parse(numbers[0], CultureInfo.InvariantCulture),
                            Longitude = double.Parse(numbers[1], CultureInfo.InvariantCulture),
                            TimeZone = double.Parse(numbers[2], CultureInfo.InvariantCulture)
                        });
                    }
                }
                stations = list;
            }
            return stations;
        }
    }
}
