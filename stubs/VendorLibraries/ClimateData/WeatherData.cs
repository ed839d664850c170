// Stand-in for the climate server's client library (ClimateData): the records it hands out (one hour of
// weather data), the hours the add-in asks environments for, and the input of EnvironmentsUtil.
using System.Collections.Generic;

namespace ClimateData
{
    /// <summary>One hour of a station's typical-year weather data.</summary>
    public class WeatherDataHour
    {
        /// <summary>Year the typical-year data are labelled with.</summary>
        public int yr;
        /// <summary>Month (1-12).</summary>
        public int mo;
        /// <summary>Day of the month.</summary>
        public int dy;
        /// <summary>Hour of the day (0-23, local standard time); the values are those of the middle of the hour.</summary>
        public int hd;
        /// <summary>Direct normal irradiance, W/m².</summary>
        public double dni;
        /// <summary>Diffuse horizontal irradiance, W/m².</summary>
        public double dhi;
        /// <summary>Global horizontal irradiance, W/m².</summary>
        public double ghi;
    }

    /// <summary>An hour to make an environment for, with its solar values ("DNI", "DHI", "GHI" in W/m²).</summary>
    public class HourInfo
    {
        public HourInfo(int year, int month, int day, int hour)
        {
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
        }

        public int Year { get; }
        public int Month { get; }
        public int Day { get; }
        public int Hour { get; }

        public Dictionary<string, double> SolarValues { get; } = new Dictionary<string, double>();
    }

    /// <summary>What EnvironmentsUtil makes environments from.</summary>
    public class EnvironmentsModel
    {
        /// <summary>Sky model type of the environments (e.g. "Perez", "CIEClear", "DaylightFactor").</summary>
        public string SkyModel { get; set; }
        /// <summary>Site latitude, degrees.</summary>
        public double Latitude { get; set; }
        /// <summary>Site longitude, degrees.</summary>
        public double Longitude { get; set; }
        /// <summary>Site time zone, hours from UTC.</summary>
        public int TimezoneOffset { get; set; }
        public List<HourInfo> Hours { get; set; }
        public string WeatherStationId { get; set; }
        public ClimateServerUtil ClimateData { get; set; }
    }
}
