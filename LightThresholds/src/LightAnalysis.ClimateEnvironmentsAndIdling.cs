using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Security;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Events;
using System.Reflection;
using System.ComponentModel;
using ClimateData;
using User = LightThresholds.Properties.Settings;
using InsightRaaS;

using UI = LightThresholds.UI;

namespace LightThresholds
{
    public partial class LightAnalysis
    {
        /// <summary>
        /// Looks up the best weather hour at 9:00 and at 15:00 on 21 September and on 21 March,
        /// averages each irradiance component across the two dates, and stores two Perez
        /// environments in the environments field, the 9:00 one first. If any of the four lookups
        /// fails, it returns false and shows the no-clear-date dialog instead.
        /// </summary>
        private bool CreateLeedv4EnvironmentsFromClimateData()
        {
            // Only a failed GetBestDay lookup clears this flag. The March lookups still run after
            // a September failure, so one bad date does not skip the other.
            bool retVal = true;

            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             System.Reflection.MethodBase.GetCurrentMethod().Name,
             0, false);

            // Only the TimeZone of this site location is read below. It is cast to int for both
            // environments.
            Autodesk.Revit.DB.SiteLocation projectLocation = _revitDocument.ActiveProjectLocation.GetSiteLocation();
            Autodesk.Revit.DB.SiteLocation surveySiteLocation = _revitDocument.SiteLocation;
            // GetBestDay fills these two by ref. They are reused for the March lookups, after the
            // September numbers have already been copied into the doubles below.
            WeatherDataHour solarDataSept921_9 = null;
            WeatherDataHour solarDataSept921_3 = null;

            // get the highest 9 AM and 3 PM ghi for each day
            double solarDataSept921_9_Dhi = 0d;
            // Every component starts at 0 and is overwritten only when both lookups for its date
            // succeed.
            double solarDataSept921_9_Dni = 0d;
            double solarDataSept921_9_Ghi = 0d;
            double solarDataSept921_9_Dsx = 0d;
            double solarDataSept921_3_Dhi = 0d;
            double solarDataSept921_3_Dni = 0d;
            double solarDataSept921_3_Ghi = 0d;
            double solarDataSept921_3_Dsx = 0d;
            double solarDataMar321_9_Dhi = 0d;
            double solarDataMar321_9_Dni = 0d;
            double solarDataMar321_9_Ghi = 0d;
            double solarDataMar321_9_Dsx = 0d;
            double solarDataMar321_3_Dhi = 0d;
            double solarDataMar321_3_Dni = 0d;
            double solarDataMar321_3_Ghi = 0d;
            double solarDataMar321_3_Dsx = 0d;

            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             "- GetBestDay",
             0, false);
            // The year is fixed at 2010 and the hour is given on a 24-hour clock (9 and 15). The
            // result in the ref argument is read only after the call returns true.
            if (climateData.GetBestDay(new DateTime(2010,9,21), 9, ref solarDataSept921_9))
            {
                // The 15:00 lookup runs only when the 9:00 lookup for the same date succeeded, and
                // the values are copied only when both succeed.
                if (climateData.GetBestDay(new DateTime(2010, 9, 21), 15, ref solarDataSept921_3))
                {
                    solarDataSept921_9_Dhi = solarDataSept921_9.dhi;
                    solarDataSept921_9_Dni = solarDataSept921_9.dni;
                    solarDataSept921_9_Ghi = solarDataSept921_9.ghi;
                    // Dsx is global minus diffuse horizontal irradiance, for example a GHI of 800
                    // and a DHI of 150 give 650.
                    solarDataSept921_9_Dsx = solarDataSept921_9_Ghi - solarDataSept921_9_Dhi;

                    solarDataSept921_3_Dhi = solarDataSept921_3.dhi;
                    solarDataSept921_3_Dni = solarDataSept921_3.dni;
                    solarDataSept921_3_Ghi = solarDataSept921_3.ghi;
                    solarDataSept921_3_Dsx = solarDataSept921_3_Ghi - solarDataSept921_3_Dhi;
                }
                else
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }
            // The same two WeatherDataHour references are refilled for 21 March, so the values
            // must be copied out before this call overwrites them.
            if (climateData.GetBestDay(new DateTime(2010, 3, 21), 9, ref solarDataSept921_9))
            {
                if (climateData.GetBestDay(new DateTime(2010, 3, 21), 15, ref solarDataSept921_3))
                {
                    solarDataMar321_9_Dhi = solarDataSept921_9.dhi;
                    solarDataMar321_9_Dni = solarDataSept921_9.dni;
                    solarDataMar321_9_Ghi = solarDataSept921_9.ghi;
                    solarDataMar321_9_Dsx = solarDataMar321_9_Ghi - solarDataMar321_9_Dhi;

                    solarDataMar321_3_Dhi = solarDataSept921_3.dhi;
                    solarDataMar321_3_Dni = solarDataSept921_3.dni;
                    solarDataMar321_3_Ghi = solarDataSept921_3.ghi;
                    solarDataMar321_3_Dsx = solarDataMar321_3_Ghi - solarDataMar321_3_Dhi;
                }
                else
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }
            // This is true only when all four lookups succeeded.
            if (retVal)
            {
                // Both fields are replaced with fresh objects on every successful call, so
                // environments from an earlier call are not reused.
                environment2 = new InsightRaaS.Environment();
                environment1 = new InsightRaaS.Environment();

                // A single Location from GetLocation is shared by both environments.
                InsightRaaS.Location locationObj = GetLocation();
                environment2.Location = locationObj;
                environment1.Location = locationObj;

                SkyModel skyModel2 = new SkyModel();
                SkyModel skyModel1 = new SkyModel();

                // Both sky models use the Perez sky type name taken from the resources.
                string skyModelType = ThresholdResults.ResourcesNL.SkyModelPerez;

                skyModel2.Type = skyModelType;
                // Each component is the mean of the September and March values at the same hour,
                // rounded up. For example, a DHI of 120 and one of 131 give 251 / 2 = 125.5, which
                // becomes 126.
                skyModel2.DHI = Math.Ceiling((solarDataSept921_3_Dhi + solarDataMar321_3_Dhi) / 2);
                skyModel2.DNI = Math.Ceiling((solarDataSept921_3_Dni + solarDataMar321_3_Dni) / 2);
                skyModel2.GHI = Math.Ceiling((solarDataSept921_3_Ghi + solarDataMar321_3_Ghi) / 2);

                environment2.SkyModel = skyModel2;

                skyModel1.Type = skyModelType;
                skyModel1.DHI = Math.Ceiling((solarDataSept921_9_Dhi + solarDataMar321_9_Dhi) / 2);
                skyModel1.DNI = Math.Ceiling((solarDataSept921_9_Dni + solarDataMar321_9_Dni) / 2);
                skyModel1.GHI = Math.Ceiling((solarDataSept921_9_Ghi + solarDataMar321_9_Ghi) / 2);
                environment1.SkyModel = skyModel1;

                // Both times carry the 21 September date even though the values average two dates.
                // The int cast truncates fractional time zones toward zero, so -5.5 becomes -5.
                environment2.Time = "2010-09-21 15:00:00";
                environment2.TimeZoneOffset = (int)projectLocation.TimeZone;
                environment1.Time = "2010-09-21 09:00:00";
                environment1.TimeZoneOffset = (int)projectLocation.TimeZone;

                environment2.Type = "Explicit";
                environment1.Type = "Explicit";


                // The shared list is rebuilt in a fixed order, morning (9:00) then afternoon
                // (15:00).
                environments = new List<InsightRaaS.Environment>();
                environments.Add(environment1);
                environments.Add(environment2);
            }
            else
            {
                // This failure path covers any of the four lookups failing. It logs the failure
                // and then tells the user through a dialog.
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**No Clear Date",
                 0, true);

                // Bug fix for: RRR-928 Message Does not appear
                // Description: This is creating an issue if the dialog box is already open and user clicks
                // on "Create Results". Added logic of IsUIMode to handle that scenario.
                UI.TaskDialogEx noClearDateTaskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                noClearDateTaskDialog.TitleAutoPrefix = false;
                noClearDateTaskDialog.MainInstruction = LightThresholdsResources.NoClearDate;
                noClearDateTaskDialog.Show();
                // The flag is already false on this path. Setting it again keeps the return value
                // unambiguous.
                retVal = false;
            }

            return retVal;
        }

        // Get the light DS environments from climate data
        private bool GetLeedv4EnvironmentsFromClimateData()
        {
            // Makes the same four GetBestDay lookups as CreateLeedv4EnvironmentsFromClimateData,
            // but the averaged values are passed on as HourInfo entries to
            // SetEnvironmentsFromEnvironmentsUtil instead of being built into Environment objects
            // here.
            bool retVal = true;

            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             System.Reflection.MethodBase.GetCurrentMethod().Name,
             0, false);

            // These are filled by ref for September and then reused for March, so each set of
            // values is copied to the doubles before the next lookup runs.
            WeatherDataHour solarDataSept921_9 = null;
            WeatherDataHour solarDataSept921_3 = null;

            // get the highest 9 AM and 3 PM ghi for each day
            double solarDataSept921_9_Dhi = 0d;
            double solarDataSept921_9_Dni = 0d;
            double solarDataSept921_9_Ghi = 0d;
            // As in the Create variant, each Dsx value is GHI minus DHI for its date and hour.
            double solarDataSept921_9_Dsx = 0d;
            double solarDataSept921_3_Dhi = 0d;
            double solarDataSept921_3_Dni = 0d;
            double solarDataSept921_3_Ghi = 0d;
            double solarDataSept921_3_Dsx = 0d;
            double solarDataMar321_9_Dhi = 0d;
            double solarDataMar321_9_Dni = 0d;
            double solarDataMar321_9_Ghi = 0d;
            double solarDataMar321_9_Dsx = 0d;
            double solarDataMar321_3_Dhi = 0d;
            double solarDataMar321_3_Dni = 0d;
            double solarDataMar321_3_Ghi = 0d;
            double solarDataMar321_3_Dsx = 0d;

            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             "- GetBestDay",
             0, false);
            // The year is fixed at 2010. Hour 9 is the morning sample and hour 15 the afternoon
            // one, and the ref result is read only after a true return.
            if (climateData.GetBestDay(new DateTime(2010, 9, 21), 9, ref solarDataSept921_9))
            {
                if (climateData.GetBestDay(new DateTime(2010, 9, 21), 15, ref solarDataSept921_3))
                {
                    solarDataSept921_9_Dhi = solarDataSept921_9.dhi;
                    solarDataSept921_9_Dni = solarDataSept921_9.dni;
                    solarDataSept921_9_Ghi = solarDataSept921_9.ghi;
                    solarDataSept921_9_Dsx = solarDataSept921_9_Ghi - solarDataSept921_9_Dhi;

                    solarDataSept921_3_Dhi = solarDataSept921_3.dhi;
                    solarDataSept921_3_Dni = solarDataSept921_3.dni;
                    solarDataSept921_3_Ghi = solarDataSept921_3.ghi;
                    solarDataSept921_3_Dsx = solarDataSept921_3_Ghi - solarDataSept921_3_Dhi;
                }
                else
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }
            // The March pass runs whatever the September outcome was, so retVal reflects all four
            // lookups.
            if (climateData.GetBestDay(new DateTime(2010, 3, 21), 9, ref solarDataSept921_9))
            {
                if (climateData.GetBestDay(new DateTime(2010, 3, 21), 15, ref solarDataSept921_3))
                {
                    solarDataMar321_9_Dhi = solarDataSept921_9.dhi;
                    solarDataMar321_9_Dni = solarDataSept921_9.dni;
                    solarDataMar321_9_Ghi = solarDataSept921_9.ghi;
                    solarDataMar321_9_Dsx = solarDataMar321_9_Ghi - solarDataMar321_9_Dhi;

                    solarDataMar321_3_Dhi = solarDataSept921_3.dhi;
                    solarDataMar321_3_Dni = solarDataSept921_3.dni;
                    solarDataMar321_3_Ghi = solarDataSept921_3.ghi;
                    solarDataMar321_3_Dsx = solarDataMar321_3_Ghi - solarDataMar321_3_Dhi;
                }
                else
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }
            // All four lookups must have succeeded to reach the averaging.
            if (retVal)
            {
                // The averaging and round-up are the same as in the Create variant, for example a
                // DNI of 601 and one of 700 average to 650.5, which becomes 651.
                double skyModel2_dhi = Math.Ceiling((solarDataSept921_3_Dhi + solarDataMar321_3_Dhi) / 2);
                double skyModel2_dni = Math.Ceiling((solarDataSept921_3_Dni + solarDataMar321_3_Dni) / 2);
                double skyModel2_ghi = Math.Ceiling((solarDataSept921_3_Ghi + solarDataMar321_3_Ghi) / 2);

                double skyModel1_dhi = Math.Ceiling((solarDataSept921_9_Dhi + solarDataMar321_9_Dhi) / 2);
                double skyModel1_dni = Math.Ceiling((solarDataSept921_9_Dni + solarDataMar321_9_Dni) / 2);
                double skyModel1_ghi = Math.Ceiling((solarDataSept921_9_Ghi + solarDataMar321_9_Ghi) / 2);

                // Holds exactly two entries, both dated 21 September 2010, at hour 9 and hour 15.
                List<HourInfo> arrayOfHourInfo = new List<HourInfo>();

                // skyModel1
                HourInfo thisHourInfo1 = new HourInfo(2010, 9, 21, 9);
                // The solar values are keyed by the strings "DNI", "DHI" and "GHI", the same keys
                // the SDA and solar access builders use.
                thisHourInfo1.SolarValues.Add("DNI", skyModel1_dni);
                thisHourInfo1.SolarValues.Add("DHI", skyModel1_dhi);
                thisHourInfo1.SolarValues.Add("GHI", skyModel1_ghi);

                // skyModel2
                HourInfo thisHourInfo2 = new HourInfo(2010, 9, 21, 15);
                thisHourInfo2.SolarValues.Add("DNI", skyModel2_dni);
                thisHourInfo2.SolarValues.Add("DHI", skyModel2_dhi);
                thisHourInfo2.SolarValues.Add("GHI", skyModel2_ghi);

                arrayOfHourInfo.Add(thisHourInfo1);
                arrayOfHourInfo.Add(thisHourInfo2);

                // The result of SetEnvironmentsFromEnvironmentsUtil becomes this method's return
                // value. This builder passes 0 as the third argument, where the SDA and solar
                // access Get variants pass .5.
                retVal = SetEnvironmentsFromEnvironmentsUtil(arrayOfHourInfo, ThresholdResults.ResourcesNL.SkyModelPerez, 0);
            }
            else
            {
                // Reached when any lookup failed. It logs, shows the no-clear-date dialog and
                // returns false.
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**No Clear Date",
                 0, true);

                // Bug fix for: RRR-928 Message Does not appear
                // Description: This is creating an issue if the dialog box is already open and user clicks
                // on "Create Results". Added logic of IsUIMode to handle that scenario.
                UI.TaskDialogEx noClearDateTaskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                noClearDateTaskDialog.TitleAutoPrefix = false;
                noClearDateTaskDialog.MainInstruction = LightThresholdsResources.NoClearDate;
                noClearDateTaskDialog.Show();

                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Asks climateData for representative hours between 8 and 18 and builds one Perez
        /// environment per returned hour into the environments field. With special set it uses the
        /// median-days query over 4 days; otherwise it uses the quad-median query over 20 days.
        /// </summary>
        bool CreateSpatialDaylightAutonomyEnvironments(bool special=false)
        {
            bool retVal = true;

            // The same 8-to-18 hour window is passed to both climate queries.
            int startHour = 8;
            int endHour = 18;
            int numDays = 20;
            // The daily-data flag is true in both branches. useSpecialValues is true only on the
            // special path, and only the median query receives it.
            bool getDailyDataFromStream = true;
            bool useSpecialValues = false;
            // The illuminance threshold comes from the user settings and goes to both queries.
            int AnalysisIlluminanceThreshold = User.Default.SDAIllumThresh;

            Autodesk.Revit.DB.SiteLocation projectLocation = _revitDocument.ActiveProjectLocation.GetSiteLocation();
            Autodesk.Revit.DB.SiteLocation surveySiteLocation = _revitDocument.SiteLocation;

            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             System.Reflection.MethodBase.GetCurrentMethod().Name,
             0, false);
            // The result may be null, which the try block treats as a climate server failure.
            IList<ClimateData.WeatherDataHour> arrayOfHours;
            if (special)
            {
                // special
                numDays = 4;
                getDailyDataFromStream = true;
                useSpecialValues = true;
                // The WxData argument is formed by adding the integer values of the direct normal
                // and diffuse horizontal irradiance members and casting the sum back to the enum.
                // The 33 is passed as is.
                arrayOfHours = climateData.GetSpatialDaylightAutonomyMedianWxDaysHours(numDays, startHour, endHour, (ClimateServerUtil.WxData)((int)(ClimateServerUtil.WxData.kDirectNmlIrradiance) + (int)(ClimateServerUtil.WxData.kDiffuseHrzIrradiance)), 33, getDailyDataFromStream, AnalysisIlluminanceThreshold, useSpecialValues);
            }
            else
            {
                // not special
                numDays = 20;
                getDailyDataFromStream = true;
                useSpecialValues = false;
                // The quad-median query is given 20 days and 5, along with the same hour window,
                // data selector and threshold as the special branch.
                arrayOfHours = climateData.GetSpatialDaylightAutonomyQuadMedWxDaysHours(numDays, 5, startHour, endHour, (ClimateServerUtil.WxData)((int)(ClimateServerUtil.WxData.kDirectNmlIrradiance) + (int)(ClimateServerUtil.WxData.kDiffuseHrzIrradiance)), getDailyDataFromStream, AnalysisIlluminanceThreshold);
            }

            try
            {
                // A null result shows the climate server error and returns false. A non-null empty
                // result leaves environments empty and returns true.
                if (arrayOfHours != null)
                {
                    // The shared list is replaced before the loop, so entries from a previous run
                    // are discarded even if this loop adds nothing.
                    environments = new List<InsightRaaS.Environment>();
                    int index = 0;
                    foreach (WeatherDataHour hour in arrayOfHours)
                    {
                        InsightRaaS.Environment thisEnv = new InsightRaaS.Environment();
                        // Each environment gets its own GetLocation result.
                        thisEnv.Location = GetLocation();

                        SkyModel skyModel = new SkyModel();
                        skyModel.Type = ThresholdResults.ResourcesNL.SkyModelPerez;

                        // Which irradiance values are used depends on the analysisForm's
                        // useSpecialSdaValues flag, not on this method's special parameter.
                        if (analysisForm.useSpecialSdaValues)
                        {
                            if (index > 0)
                            {
                                skyModel.DHI = 1;
                                skyModel.DNI = 1;
                                skyModel.GHI = 1;
                            }
                        }
                        else
                        {
                            index++;
                            // A non-positive diffuse or direct value is raised to 1, so a DHI of 0
                            // becomes 1 and a DHI of 45 stays 45. GHI is copied unchanged, even
                            // when it is 0.
                            skyModel.DHI = hour.dhi > 0 ? hour.dhi : 1;
                            skyModel.DNI = hour.dni > 0 ? hour.dni : 1;
                            skyModel.GHI = hour.ghi;
                        }
                        thisEnv.SkyModel = skyModel;
                        // The time string comes from climateData for the weather hour, rather than
                        // from a fixed date as in the LEED builders.
                        thisEnv.Time = climateData.GetDateTimeString(hour);
                        // The project time zone is truncated to an int, the same as in the LEED
                        // builders.
                        thisEnv.TimeZoneOffset = (int)projectLocation.TimeZone;
                        thisEnv.Type = "Explicit";
                        environments.Add(thisEnv);
                    }
                }
                else
                {
                    ThresholdResults.RDALogger.LogMessage(
                     ThresholdResults.RDALogger.MainLog,
                     "**ClimateServer data returned no hours",
                     0, true);

                    // Bug fix for: RRR-928 Message Does not appear
                    // Description: This is creating an issue if the dialog box is already open and user clicks
                    // on "Create Results". Added logic of IsUIMode to handle that scenario.
                    UI.TaskDialogEx climateServerBadTaskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                    climateServerBadTaskDialog.TitleAutoPrefix = false;
                    climateServerBadTaskDialog.MainInstruction = LightThresholdsResources.ClimateServerBad;
                    climateServerBadTaskDialog.Show();

                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged here, but retVal keeps its current value, so the caller
                // sees true with whatever environments were added before the throw.
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name,
                 0, false);
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
                 0, true);
            }

            return retVal;
        }

        // Get the sda environments from climate data
        private bool GetSpatialDaylightAutonomyEnvironments(bool special=false)
        {
            // Runs the same two climate queries as CreateSpatialDaylightAutonomyEnvironments, but
            // converts each returned hour into an HourInfo and lets
            // SetEnvironmentsFromEnvironmentsUtil build the environments.
            bool retVal = true;

            int startHour = 8;
            int endHour = 18;
            int numDays = 20;
            bool getDailyDataFromStream = true;
            bool useSpecialValues = false;
            int AnalysisIlluminanceThreshold = User.Default.SDAIllumThresh;
            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             System.Reflection.MethodBase.GetCurrentMethod().Name,
             0, false);
            // A null result leads to the climate server dialog and a false return.
            IList<ClimateData.WeatherDataHour> arrayOfHours;
            if (special)
            {
                // special
                numDays = 4;
                getDailyDataFromStream = true;
                useSpecialValues = true;
                arrayOfHours = climateData.GetSpatialDaylightAutonomyMedianWxDaysHours(numDays, startHour, endHour, (ClimateServerUtil.WxData)((int)(ClimateServerUtil.WxData.kDirectNmlIrradiance) + (int)(ClimateServerUtil.WxData.kDiffuseHrzIrradiance)), 33, getDailyDataFromStream, AnalysisIlluminanceThreshold, useSpecialValues);
            }
            else
            {
                // not special
                numDays = 20;
                getDailyDataFromStream = true;
                useSpecialValues = false;
                arrayOfHours = climateData.GetSpatialDaylightAutonomyQuadMedWxDaysHours(numDays, 5, startHour, endHour, (ClimateServerUtil.WxData)((int)(ClimateServerUtil.WxData.kDirectNmlIrradiance) + (int)(ClimateServerUtil.WxData.kDiffuseHrzIrradiance)), getDailyDataFromStream, AnalysisIlluminanceThreshold);
            }

            try
            {
                if (arrayOfHours != null)
                {
                    List<HourInfo> arrayOfHourInfo = new List<HourInfo>();
                    int index = 0;
                    foreach (WeatherDataHour hour in arrayOfHours)
                    {
                        // Every component starts at 1, which is what an entry keeps when the
                        // form's special-values flag leaves it untouched.
                        double dniValue = 1;
                        double dhiValue = 1;
                        double ghiValue = 1;

                        // This branch is driven by the form flag useSpecialSdaValues, not by the
                        // special parameter.
                        if (analysisForm.useSpecialSdaValues)
                        {
                            if (index > 0)
                            {
                                dhiValue = 1;

                                dhiValue = 1;
                                ghiValue = 1;
                            }
                        }
                        else
                        {
                            index++;
                            // Non-positive DHI and DNI are raised to 1, for example a DNI of -3
                            // becomes 1. GHI is taken as is.
                            dhiValue = hour.dhi > 0 ? hour.dhi : 1;
                            dniValue = hour.dni > 0 ? hour.dni : 1;
                            ghiValue = hour.ghi;
                        }

                        // The year is fixed at 2010, and the month, day and hour come from the
                        // weather record's mo, dy and hd fields.
                        HourInfo thisEnv = new HourInfo(2010, hour.mo, hour.dy, hour.hd);
                        thisEnv.SolarValues.Add("DNI", dniValue);
                        thisEnv.SolarValues.Add("DHI", dhiValue);
                        thisEnv.SolarValues.Add("GHI", ghiValue);
                        arrayOfHourInfo.Add(thisEnv);
                    }
                    // Every returned hour has been converted before this single call. The Perez
                    // sky type and .5 are passed along.
                    retVal = SetEnvironmentsFromEnvironmentsUtil(arrayOfHourInfo, ThresholdResults.ResourcesNL.SkyModelPerez, .5);
                }
                else
                {
                    ThresholdResults.RDALogger.LogMessage(
                     ThresholdResults.RDALogger.MainLog,
                     "**ClimateServer data returned no hours",
                     0, true);

                    // Bug fix for: RRR-928 Message Does not appear
                    // Description: This is creating an issue if the dialog box is already open and user clicks
                    // on "Create Results". Added logic of IsUIMode to handle that scenario.
                    UI.TaskDialogEx climateServerBadTaskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                    climateServerBadTaskDialog.TitleAutoPrefix = false;
                    climateServerBadTaskDialog.MainInstruction = LightThresholdsResources.ClimateServerBad;
                    climateServerBadTaskDialog.Show();

                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here; the return value stays as it was set before the
                // throw.
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name,
                 0, false);
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
                 0, true);
            }

            return retVal;
        }

        /// <summary>
        /// Steps hour by hour through the user's solar access date, from the start hour up to but
        /// not including the end hour. For every hour whose climate direct normal irradiance is
        /// above 0, it adds a CIE clear-sky environment with fixed values.
        /// </summary>
        bool CreateSolarAccessEnvironments()
        {
            bool retVal = true;

            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             System.Reflection.MethodBase.GetCurrentMethod().Name,
             0, false);
            // evaluate climate data dates/times
            DateTime thisDateTime = new DateTime(User.Default.SolarAccessDate.Year, User.Default.SolarAccessDate.Month, User.Default.SolarAccessDate.Day, User.Default.SolarAccessStartTime.Hour,  0,0);
            // Only the hour part of the start and end settings is used, so a start of 8:30 and an
            // end of 17:45 cover hours 8 through 16, which is nine steps.
            DateTime dateTimeEnd = new DateTime(User.Default.SolarAccessDate.Year, User.Default.SolarAccessDate.Month, User.Default.SolarAccessDate.Day, User.Default.SolarAccessEndTime.Hour, 0, 0);
                
            Autodesk.Revit.DB.SiteLocation projectLocation = _revitDocument.ActiveProjectLocation.GetSiteLocation();
            Autodesk.Revit.DB.SiteLocation surveySiteLocation = _revitDocument.SiteLocation;

            try
            {
                environments = new List<InsightRaaS.Environment>();
                // The loop compares hours only. An end hour equal to or earlier than the start
                // hour produces no environments but still returns true.
                while (thisDateTime.Hour < dateTimeEnd.Hour)
                {
                    // The climate irradiance only decides whether an hour is included. The sky
                    // values below are fixed at DHI 1, DNI 1000 and GHI 1000.
                    if (climateData.GetDirectNormalIrradiance(thisDateTime) > 0)
                    {
                        InsightRaaS.Environment thisEnv = new InsightRaaS.Environment();
                        thisEnv.Location = GetLocation();

                        SkyModel skyModel = new SkyModel();
                        skyModel.Type = ThresholdResults.ResourcesNL.SkyModelCIEClear;
                        skyModel.DHI = 1;
                        skyModel.DNI = 1000;
                        skyModel.GHI = 1000;

                        thisEnv.SkyModel = skyModel;

                        // The hour has no leading zero in this format, so 9 AM appears as 9:00:00
                        // and not 09:00:00.
                        thisEnv.Time = thisDateTime.ToString("yyyy-MM-dd H:mm:ss");
                        thisEnv.TimeZoneOffset = (int)projectLocation.TimeZone;
                        thisEnv.Type = "Explicit";
                        environments.Add(thisEnv);
                    }
                    thisDateTime = thisDateTime.AddHours(1);
                    // The walk stops if stepping forward one hour lands on hour 0 of the next day.
                    if (thisDateTime.Hour == 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through leaves environments holding the hours added so far,
                // and retVal stays true.
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name,
                 0, false);
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
                 0, true);
            }

            return retVal;
        }

        // Get the solar access environments from climate data
        private bool GetSolarAccessEnvironments()
        {
            // Walks the same hours and applies the same irradiance gate as
            // CreateSolarAccessEnvironments, then passes HourInfo entries with the fixed CIE
            // clear-sky values to SetEnvironmentsFromEnvironmentsUtil.
            bool retVal = true;

            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             System.Reflection.MethodBase.GetCurrentMethod().Name,
             0, false);
            // evaluate climate data dates/times
            DateTime thisDateTime = new DateTime(User.Default.SolarAccessDate.Year, User.Default.SolarAccessDate.Month, User.Default.SolarAccessDate.Day, User.Default.SolarAccessStartTime.Hour, 0, 0);
            DateTime dateTimeEnd = new DateTime(User.Default.SolarAccessDate.Year, User.Default.SolarAccessDate.Month, User.Default.SolarAccessDate.Day, User.Default.SolarAccessEndTime.Hour, 0, 0);

            try
            {
                List<HourInfo> arrayOfHourInfo = new List<HourInfo>();
                // Only hours are compared, so an end hour at or before the start hour leaves the
                // list empty.
                while (thisDateTime.Hour < dateTimeEnd.Hour)
                {
                    if (climateData.GetDirectNormalIrradiance(thisDateTime) > 0)
                    {
                        // Unlike the SDA and LEED builders, the year here comes from the user's
                        // solar access date rather than being fixed at 2010.
                        HourInfo thisEnv = new HourInfo(thisDateTime.Year, thisDateTime.Month, thisDateTime.Day, thisDateTime.Hour);
                        thisEnv.SolarValues.Add("DNI", 1000);
                        thisEnv.SolarValues.Add("DHI", 1);
                        thisEnv.SolarValues.Add("GHI", 1000);
                        arrayOfHourInfo.Add(thisEnv);
                    }
                    thisDateTime = thisDateTime.AddHours(1);
                    if (thisDateTime.Hour == 0)
                    {
                        break;
                    }
                }
                // This call is made even when no hour passed the irradiance check.
                retVal = SetEnvironmentsFromEnvironmentsUtil(arrayOfHourInfo, ThresholdResults.ResourcesNL.SkyModelCIEClear, .5);
            }
            catch (Exception ex)
            {
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name,
                 0, false);
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
                 0, true);
            }

            return retVal;
        }

        /// <summary>
        /// Takes the quad-median SDA hours (20 days, 5, hours 8 to 18, 300) and moves them onto the
        /// user's solar access year. For each resulting time with direct normal irradiance above 0,
        /// it appends a Perez environment with fixed values DHI 100, DNI 1000 and GHI 1000.
        /// </summary>
        bool CreateMultiDaySolarAccessEnvironments()
        {
            bool retVal = true;

            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             System.Reflection.MethodBase.GetCurrentMethod().Name,
             0, false);
            Autodesk.Revit.DB.SiteLocation projectLocation = _revitDocument.ActiveProjectLocation.GetSiteLocation();
            Autodesk.Revit.DB.SiteLocation surveySiteLocation = _revitDocument.SiteLocation;

            // The 300 sits in the argument slot where the SDA builders pass the user's illuminance
            // threshold.
            IList<ClimateData.WeatherDataHour> arrayOfHours = climateData.GetSpatialDaylightAutonomyQuadMedWxDaysHours(20, 5, 8, 18, (ClimateServerUtil.WxData)((int)(ClimateServerUtil.WxData.kDirectNmlIrradiance) + (int)(ClimateServerUtil.WxData.kDiffuseHrzIrradiance)), true, 300);
            List<DateTime> arrayOfDates = new List<DateTime>();
            // A null query result is treated as an empty list, which yields no dates and so no
            // environments.
            foreach (WeatherDataHour solarDataPoint in arrayOfHours ?? new List<WeatherDataHour>())
            {
                // The DateTime constructor throws for a month and day that do not exist in the
                // chosen year, such as 29 February in a non-leap year. This loop runs before the
                // try block.
                DateTime thisDateTime = new DateTime(User.Default.SolarAccessDate.Year, solarDataPoint.mo, solarDataPoint.dy, solarDataPoint.hd, 0, 0);
                arrayOfDates.Add(thisDateTime);
            }

            try
            {
                List<String> arrayString = new List<String>();
                foreach (DateTime thisDateTime in arrayOfDates)
                {
                    // The climate irradiance is checked again for the re-dated time, and only
                    // hours above 0 are kept.
                    if (climateData.GetDirectNormalIrradiance(thisDateTime) > 0)
                    {
                        InsightRaaS.Environment thisEnv = new InsightRaaS.Environment();
                        thisEnv.Location = GetLocation();

                        SkyModel skyModel = new SkyModel();
                        skyModel.Type = ThresholdResults.ResourcesNL.SkyModelPerez;
                        skyModel.DHI = 100;
                        skyModel.DNI = 1000;
                        skyModel.GHI = 1000;

                        thisEnv.SkyModel = skyModel;
                        thisEnv.Time = thisDateTime.ToString("yyyy-MM-dd H:mm:ss");
                        thisEnv.TimeZoneOffset = (int)projectLocation.TimeZone;
                        thisEnv.Type = "Explicit";
                        // This appends to the environments list already held by the field instead
                        // of creating a new one, so any entries already in it remain.
                        environments.Add(thisEnv);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the method still returns true.
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name,
                 0, false);
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
                 0, true);
            }

            return retVal;
        }

        // Get the multi day solar access environments from climate data
        private bool GetMultiDaySolarAccessEnvironments()
        {
            // Mirrors CreateMultiDaySolarAccessEnvironments, but collects HourInfo entries and
            // passes them to SetEnvironmentsFromEnvironmentsUtil with the Perez sky type and .5.
            bool retVal = true;
            ThresholdResults.RDALogger.LogMessage(
             ThresholdResults.RDALogger.MainLog,
             System.Reflection.MethodBase.GetCurrentMethod().Name,
             0, false);
            // The query arguments are identical to those in CreateMultiDaySolarAccessEnvironments,
            // so both variants select the same hours.
            IList<ClimateData.WeatherDataHour> arrayOfHours = climateData.GetSpatialDaylightAutonomyQuadMedWxDaysHours(20, 5, 8, 18, (ClimateServerUtil.WxData)((int)(ClimateServerUtil.WxData.kDirectNmlIrradiance) + (int)(ClimateServerUtil.WxData.kDiffuseHrzIrradiance)), true, 300);
            List<DateTime> arrayOfDates = new List<DateTime>();
            foreach (WeatherDataHour solarDataPoint in arrayOfHours ?? new List<WeatherDataHour>())
            {
                // As in the Create variant, this conversion runs outside the try block, so an
                // invalid month and day for the chosen year throws out of the method.
                DateTime thisDateTime = new DateTime(User.Default.SolarAccessDate.Year, solarDataPoint.mo, solarDataPoint.dy, solarDataPoint.hd, 0, 0);
                arrayOfDates.Add(thisDateTime);
            }

            try
            {
                List<HourInfo> arrayOfHourInfo = new List<HourInfo>();
               foreach (DateTime thisDateTime in arrayOfDates)
                {
                    if (climateData.GetDirectNormalIrradiance(thisDateTime) > 0)
                    {
                        // The year of each entry is the user's solar access year, carried over
                        // from the re-dated time.
                        HourInfo thisEnv = new HourInfo(thisDateTime.Year, thisDateTime.Month, thisDateTime.Day, thisDateTime.Hour);
                        thisEnv.SolarValues.Add("DNI", 1000);
                        thisEnv.SolarValues.Add("DHI", 100);
                        thisEnv.SolarValues.Add("GHI", 1000);
                        arrayOfHourInfo.Add(thisEnv);
                    }
                }
                // The call is made even when the list is empty.
                retVal = SetEnvironmentsFromEnvironmentsUtil(arrayOfHourInfo, ThresholdResults.ResourcesNL.SkyModelPerez, .5);
            }
            catch (Exception ex)
            {
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name,
                 0, false);
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
                 0, true);
            }

            return retVal;
        }

        /// <summary>
        /// Builds a duration string from the localized hour, minute and second formats, choosing
        /// the singular format for a value of exactly 1 and the plural format otherwise. Only the
        /// Hours, Minutes and Seconds components are read, so whole days in the span do not appear.
        /// </summary>
        private string FormatTimeSpan(TimeSpan span)
        {
            string formattedValue = String.Empty;
            string hourString = string.Empty;
            string minuteString = string.Empty;
            string secondString = string.Empty;

            // The hours part is added only when it is above 0.
            if (span.Hours > 0)
            {
                if (span.Hours == 1)
                {
                    hourString = string.Format(LightThresholdsResources.TimeInHour,
                        span.Hours);
                }
                else
                {
                    hourString = string.Format(LightThresholdsResources.TimeInHours,
                        span.Hours);
                }

                formattedValue = formattedValue + hourString + " ";
            }

            // The minutes part also appears when hours are shown, so 1 h 0 m 5 s uses TimeInHour
            // with 1, then TimeInMinutes with 0, then TimeInSeconds with 5.
            if (span.Minutes > 0 || span.Hours > 0)
            {
                if (span.Minutes == 1)
                {
                    minuteString = string.Format(LightThresholdsResources.TimeInMinute,
                                span.Minutes);
                }
                else
                {
                    minuteString = string.Format(LightThresholdsResources.TimeInMinutes,
                       span.Minutes);
                }

                formattedValue = formattedValue + minuteString + " ";
            }

            // Seconds are always added, and 0 uses the plural format.
            if (span.Seconds == 1)
            {
                secondString = string.Format(LightThresholdsResources.TimeInSecond,
                     span.Seconds);
            }
            else
            {
                secondString = string.Format(LightThresholdsResources.TimeInSeconds,
                    span.Seconds);
            }

            formattedValue += secondString;

            return formattedValue;
        }

        public static PendingAnalysisResponse DisplayAnalysisPendingTaskDialog(
            Document revitDoc,
            ThresholdResults.AnalysisRunInfoLive analysisRunJobsInfo)
        {
            // Waiting is the default unless the user picks a link other than the first.
            PendingAnalysisResponse retValue = PendingAnalysisResponse.waitForAnalysis;
            int numJobsComplete;
            int numJobs;

            // The job counts come back as out values, but the dialog uses only the message text.
            StringBuilder messageSB = BuildAnalysisRunningMessage(
                revitDoc,
                analysisRunJobsInfo,
                out numJobsComplete,
                out numJobs);

            UI.TaskDialogEx analysisPendingTaskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
            analysisPendingTaskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, LightThresholdsResources.ResultsPendingButton1);
            analysisPendingTaskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, LightThresholdsResources.ResultsPendingButton2);
            analysisPendingTaskDialog.DefaultButton = TaskDialogResult.CommandLink1;
            analysisPendingTaskDialog.TitleAutoPrefix = false;
            analysisPendingTaskDialog.MainInstruction = messageSB.ToString();
            TaskDialogResult pendingResults = analysisPendingTaskDialog.Show();
            // The first command link and closing the dialog (Cancel) both mean keep waiting, so
            // only the second link leads to the cancel path.
            if ((pendingResults == TaskDialogResult.CommandLink1)
                || (pendingResults == TaskDialogResult.Cancel))
            {
                retValue = PendingAnalysisResponse.waitForAnalysis;
            }
            else
            {
                retValue = PendingAnalysisResponse.cancelAnalysis;
                // The remote jobs are cancelled first, and then NeedSave is cleared on the run
                // info before its stored record is deleted.
                analysisRunJobsInfo.CancelJobs();

                analysisRunJobsInfo.NeedSave = false;
                // remove the analysis run record here 
                using (Transaction transaction = new Transaction(revitDoc, LightThresholdsResources.RemoveCanceledRun))
                {
                    transaction.Start();
                    ThresholdResults.LARDataAccess.RemoveAnalysisRun(revitDoc, analysisRunJobsInfo.GetAnalysisTimeStamp());
                    transaction.Commit();
                }

                // remove from the AnalysisManager's list
                analysisManager.RemoveAnalysisRunInfo(analysisRunJobsInfo);

                UI.TaskDialogEx cancelCompleteTaskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                cancelCompleteTaskDialog.TitleAutoPrefix = false;
                cancelCompleteTaskDialog.MainInstruction = LightThresholdsResources.CancelComplete;
                cancelCompleteTaskDialog.Show();
            }

            return retValue;
        }

        /// <summary>
        /// Used in building the messages displayed in the AnalysisPending TaskDialog
        /// </summary>
        public static StringBuilder BuildAnalysisRunningMessage(
            Document revitDoc,
            ThresholdResults.AnalysisRunInfoLive analysisRunJobsInfo,
            out int numJobsComplete,
            out int numJobs)
        {
            // GetJobStatusAll fills five counts at once. The message uses the total, complete and
            // error counts.
            int numJobsQueued;
            int numJobsError;
            int numJobsOther;
            analysisRunJobsInfo.GetJobStatusAll(out numJobs, out numJobsQueued, out numJobsComplete, out numJobsError, out numJobsOther);

            StringBuilder message = new StringBuilder();
            // The first line shows the analysis type's display name, looked up by AnalysisType in
            // AnalysisTypeDisplayNameMap, together with the document title.
            message.AppendLine(
                string.Format(
                    LightThresholdsResources.AnalysisRunningMessage,
                    ThresholdResults.AnalysisUtil.AnalysisTypeDisplayNameMap[analysisRunJobsInfo.AnalysisType],
                    revitDoc.Title));

            message.AppendLine();

            // When no jobs have been submitted, the message is just the heading line and a blank
            // line.
            if (numJobs > 0)
            {
                message.AppendLine(string.Format(LightThresholdsResources.AnalysisRunningJobsSubmitted, numJobs));
                message.AppendLine(string.Format(LightThresholdsResources.AnalysisRunningJobsComplete, numJobsComplete));

                // The failed line appears only when at least one job has errored.
                if (numJobsError > 0)
                {
                    message.AppendLine(string.Format(LightThresholdsResources.AnalysisRunningJobsFailed, numJobsError));
                }
                message.AppendLine();

                // when did this analysis start?                  
                message.AppendLine(
                    string.Format(LightThresholdsResources.AnalysisRunningJobTimestamp, (analysisRunJobsInfo.AnalysisStartTime.ToShortDateString() + " " + analysisRunJobsInfo.AnalysisStartTime.ToShortTimeString())));
            }


            return message;
        }

        /// <summary>
        /// Asks the user to confirm cancelling after warning about jobs already complete. It
        /// returns false only when the second link is chosen, so closing the dialog counts as
        /// confirming.
        /// </summary>
        private static bool ReallyCancelJobs(int numJobsComplete)
        {
            bool retValue = true;

            string messageString;
            // The singular warning is used for exactly one completed job. Any other count, 0
            // included, goes through the plural format with the number.
            if (numJobsComplete == 1)
            {
                messageString = LightThresholdsResources.WarnChargeForJob;
            }
            else
            {
                messageString = string.Format(LightThresholdsResources.WarnChargeForJobs, numJobsComplete);
            }

            UI.TaskDialogEx confirmCancelJobsTaskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
            confirmCancelJobsTaskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, LightThresholdsResources.YesCancel);
            confirmCancelJobsTaskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, LightThresholdsResources.NoCancel);
            confirmCancelJobsTaskDialog.MainInstruction = messageString;
            confirmCancelJobsTaskDialog.TitleAutoPrefix = false;
            TaskDialogResult confirmCancel = confirmCancelJobsTaskDialog.Show();
            if (confirmCancel == TaskDialogResult.CommandLink2)
            {
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Subscribe to the Idling event.
        /// </summary>
        /// <param name="uiApp">Autodesk.Revit.UI.UIApplication</param>
        /// <returns>true if successful</returns>
        public static bool SubscribeToIdling(Autodesk.Revit.UI.UIApplication uiApp)
        {
            ThresholdResults.RDALogger.LogMessage(ThresholdResults.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);

            // Custom Logs - for LB Simulation Requested via Socket Service main process
            InitLogger(ref ThresholdResults.RDALogger.ProcLog, ThresholdResults.MainProcessType.kLBSim);

            // Any exception during subscription is logged and turns the result false.
            bool subscribed = true;
            try
            {
                // don't subscribe if already subscribed
                if (idleHandler == null)
                {
                    // The delegate is created once and cached in the static idleHandler, so later
                    // unsubscribe calls remove the same instance that was added.
                    idleHandler = new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(onIdleCheck);
                }

                // make sure we're subscribed only once (some risk here of unsubscribing if not subscribed?)
                uiApp.Idling -= idleHandler;
                // Because -= runs just before with the same cached delegate, repeated calls do not
                // stack duplicate Idling handlers.
                uiApp.Idling += idleHandler;

                // The main log points to the process log, where the subscription is recorded too.
                ThresholdResults.RDALogger.LogMessage(ThresholdResults.RDALogger.MainLog, "- Subscribed.  See Proc log...", 0, false);
                ThresholdResults.RDALogger.LogMessage(ThresholdResults.RDALogger.MainLog, "", 0, false);
                ThresholdResults.RDALogger.LogMessage(ThresholdResults.RDALogger.ProcLog, "", 0, false);
                ThresholdResults.RDALogger.LogMessage(ThresholdResults.RDALogger.ProcLog, "- ...Subscribed", 0, false);
            }
            catch (Exception ex)
            {
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name,
                 0, false);
                ThresholdResults.RDALogger.LogMessage(
                 ThresholdResults.RDALogger.MainLog,
                 string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
                 0, true);
                subscribed = false;
            }
            return subscribed;
        }

        /// <summary>
        /// Runs on every Revit Idling event and polls OnIdleCheckForResults with both flags false.
        /// The handler stays attached while that call returns true.
        /// </summary>
        private static void onIdleCheck(object sender,
            Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            UIApplication uiApp = sender as Autodesk.Revit.UI.UIApplication;

            // A false result is treated as all results being handled, so the handler removes
            // itself.
            if (!OnIdleCheckForResults(uiApp, false, false))
            {
                // all done - release the hook
                uiApp.Idling -= idleHandler;
                // Custom Log for LB Simulations - Idling removed
                ThresholdResults.RDALogger.LogMessage(ThresholdResults.RDALogger.ProcLog, "Unsubscribing from onIdleCheck", 0, false);
                ThresholdResults.RDALogger.LogMessage(ThresholdResults.RDALogger.ProcLog, "", 0, false);
                // The process log is written out once the hook has been released, with process
                // type kNone.
                ThresholdResults.RDALogger.SaveLogFile(ThresholdResults.RDALogger.ProcLog, ThresholdResults.MainProcessType.kNone);

            }
        }
    }
}
