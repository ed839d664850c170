/*
 * Sets up the light analysis entry object. Its constructors store the settings and UI-mode flag in
 * static properties, copy the flag into ModelDataUtil, create the analysis and view managers when
 * they are absent, and register an assembly resolver. The resolver handles loads the runtime
 * cannot satisfy by loading a matching DLL from the folder that holds this assembly. JSON key
 * constants and run-state fields are declared for the analysis work.
 */
using Autodesk.Revit.DB;
using LightThresholds.Properties;
using LightThresholds.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace LightThresholds
{
    public partial class LightAnalysis
    {
        #region consts
        private const string JSON_RENDERINGS_KEY = "renderings";
        private const string JSON_JOBINFO_KEY = "JobInfo";
        private const string JSON_ENERGY_KEY = "Energy";
        private const string JSON_ENVIRONMENTS_KEY = "Environments";
        private const string JSON_SENSORS_KEY = "Sensors";
        private const string JSON_VERSION_KEY = "Version";
        private const string JSON_FRAMES_KEY = "frames";
        private const string JSON_IMAGES_KEY = "images";
        private const string JSON_POSITION_KEY = "position";
        private const string JSON_RESULT_KEY = "result";

        #endregion

        #region fields
        /// <summary>
        /// Static, so the value from the most recent constructor call applies to every instance.
        /// </summary>
        public static bool IsUIMode { get; set; }

        public static bool UseSavedResultsForStudy { get; set; }

        public static LightAnalysisSettings AnalysisSettings { get; set; }
        public static ThresholdResults.RecordedAnalysisInfo RecordedAnalysisInfo { get; set; }

        public static ICollection<Element> _runPlacedValidRooms;
        public static ICollection<Element> _docPlacedValidRooms;

        LeedAnalysisForm analysisForm;
        List<InsightRaaS.Environment> environments;
        InsightRaaS.Environment environment2;
        InsightRaaS.Environment environment1;
        private List<DisplayLevel> exportLevels;
        ThresholdResults.ResultsDataUtil dataUtil;
        private List<ThresholdResults.ViewUtil.DocumentDesignOption> _spdDesignOptions = new List<ThresholdResults.ViewUtil.DocumentDesignOption>();
        bool v3100viewsUpdated;
        #endregion

        /// <summary>
        /// Uses fresh default settings and runs in UI mode.
        /// </summary>
        public LightAnalysis() : this(new LightAnalysisSettings(), true)
        {

        }

        public LightAnalysis(LightAnalysisSettings settings, bool isUIMode)
        {
            AnalysisSettings = settings;
            IsUIMode = isUIMode;
            ModelDataUtil.IsUIMode = isUIMode;
            // The managers are created only when null, so later instances reuse the managers that
            // already exist.
            if(analysisManager == null)
            {
                analysisManager = new AnalysisManager();
            }
            if(viewManager == null)
            {
                viewManager = new AnalysisViewManager();
            }
            // Each constructed instance adds another handler. The runtime calls it only after
            // normal probing fails.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssemblies);
        }

        private Assembly ResolveAssemblies(object sender, ResolveEventArgs args)
        {
            // A full name such as "Foo, Culture=neutral" yields the simple name Foo, which maps to
            // Foo.dll. A name with no comma goes straight to null.
            int commaIndex = args.Name.IndexOf(",");
            if (commaIndex > -1)
            {
                string dllname = args.Name.Substring(0, commaIndex);
                //As an add-in, look in this assembly's own directory, since
                //AppDomain.CurrentDomain.BaseDirectory returns the host application's directory
                string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string filename = Path.Combine(directory, dllname + ".dll");
                if (File.Exists(filename))
                {
                    Assembly myDLL = Assembly.LoadFrom(filename);
                    return myDLL;
                }
            }
            // Null tells the runtime this handler could not supply the assembly, so the load fails
            // unless another handler resolves it.
            return null;
        }
        public static AnalysisManager AnalysisMgr { get { return analysisManager; } }
    }
}
