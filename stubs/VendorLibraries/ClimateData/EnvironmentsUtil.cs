// Stand-in for the climate library's EnvironmentsUtil: turns hours with solar values into the JSON of
// rendering-service environments (InsightRaaS.Environment), as the add-in parses them back.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ClimateData
{
    public static class EnvironmentsUtil
    {
        /// <summary>
        /// One environment JSON per hour of the model: the site location ("latitude longitude"), the model's
        /// sky type with the hour's DNI, DHI and GHI, the hour moved by hourOffset hours (0.5: the middle of
        /// the hour) as "yyyy-MM-dd H:mm:ss", the model's time zone, and the type "Explicit".
        /// </summary>
        public static List<string> GetEnvironmentString(EnvironmentsModel model, double hourOffset)
        {
            List<string> environments = new List<string>();
            string location = model.Latitude.ToString("F6", CultureInfo.InvariantCulture) + " "
                + model.Longitude.ToString("F6", CultureInfo.InvariantCulture);
            foreach (HourInfo hour in model.Hours)
            {
                DateTime time = new DateTime(hour.Year, hour.Month, hour.Day, hour.Hour, 0, 0).AddHours(hourOffset);
                InsightRaaS.Environment environment = new InsightRaaS.Environment
                {
                    Location = location,
                    SkyModel = new InsightRaaS.SkyModel
                    {
                        Type = model.SkyModel,
                        DNI = hour.SolarValues["DNI"],
                        DHI = hour.SolarValues["DHI"],
                        GHI = hour.SolarValues["GHI"]
                    },
                    Time = time.ToString("yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture),
                    TimeZoneOffset = model.TimezoneOffset,
                    Type = "Explicit"
                };
                environments.Add(InsightRaaS.JSONHelper.ToJson(environment));
            }
            return environments;
        }
    }
}
