// The add-in's user settings: one user-scoped setting per value the add-in reads or writes, with its
// default. Reached as Settings.Default (the files alias it as User); Save() and Reload() come from
// ApplicationSettingsBase.
namespace LightThresholds.Properties
{
    /// <summary>
    /// Holds the add-in's persistent user choices as typed properties over one shared
    /// ApplicationSettingsBase instance. Each property reads and writes the base indexer under its
    /// own name and casts the stored object back to its type. When no saved value exists, the text
    /// of DefaultSettingValueAttribute is converted to the property's type and used instead. Every
    /// setting is user scoped, so each can be changed at run time and is saved per user. Save first
    /// writes every value back through the indexer and only then calls the base Save.
    /// </summary>
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once when the type initializes and wrapped by Synchronized so several threads
        /// can use it; every caller shares this instance, so a value set anywhere is seen
        /// everywhere and written by the next Save.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Returns the shared instance without reloading, so values saved by another process appear
        /// only after Reload.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Sets each value to itself before saving: Mono writes a value that was only read (a default) as an
        /// empty text, which reads back as 1 January of year 1 or an empty string.
        /// </summary>
        public override void Save()
        {
            // Reading each value through the indexer loads it, falling back to the default when
            // nothing is stored, and the assignment turns it into an explicitly set value; the
            // loop touches every setting before anything is written.
            foreach (global::System.Configuration.SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];
            // Persists the user-scoped values once the loop has set every one of them.
            base.Save();
        }

        /// <summary>
        /// The getter unboxes the stored object, and the key text must match the property name
        /// exactly; an unknown key makes the indexer throw SettingsPropertyNotFoundException. The
        /// default text "32" converts to the int 32.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32")]
        public int AnalysisPlaneHeight
        {
            get
            {
                return ((int)(this["AnalysisPlaneHeight"]));
            }
            set
            {
                this["AnalysisPlaneHeight"] = value;
            }
        }

        /// <summary>
        /// The default text is parsed into a DateTime with no time zone offset; the AnalysisTime1
        /// and AnalysisTime2 defaults fall on the same day, six hours apart, and are stored as
        /// separate entries.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2010-09-21T09:00:00")]
        public global::System.DateTime AnalysisTime1
        {
            get
            {
                return ((global::System.DateTime)(this["AnalysisTime1"]));
            }
            set
            {
                this["AnalysisTime1"] = value;
            }
        }

        /// <summary>
        /// Set and saved independently of AnalysisTime1; nothing here keeps it later than that
        /// time, so ordering rests with the code that sets them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2010-09-21T15:00:00")]
        public global::System.DateTime AnalysisTime2
        {
            get
            {
                return ((global::System.DateTime)(this["AnalysisTime2"]));
            }
            set
            {
                this["AnalysisTime2"] = value;
            }
        }

        /// <summary>
        /// Int with default 20; the three ASE settings are separate values, so changing one leaves
        /// the other two at their own stored or default values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int ASEArPctThresh
        {
            get
            {
                return ((int)(this["ASEArPctThresh"]));
            }
            set
            {
                this["ASEArPctThresh"] = value;
            }
        }

        /// <summary>
        /// Default 1000, held as int; assigning through the typed setter keeps the stored object an
        /// int, so the getter's cast succeeds.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ASEIllumThresh
        {
            get
            {
                return ((int)(this["ASEIllumThresh"]));
            }
            set
            {
                this["ASEIllumThresh"] = value;
            }
        }

        /// <summary>
        /// Default 250; like every int setting here it accepts zero or negative values, since the
        /// setter checks nothing.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public int ASENumHrThresh
        {
            get
            {
                return ((int)(this["ASENumHrThresh"]));
            }
            set
            {
                this["ASENumHrThresh"] = value;
            }
        }

        /// <summary>
        /// The default text "100" becomes the double 100.0; DHI1 and DHI2 start equal but are
        /// separate entries.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double DHI1
        {
            get
            {
                return ((double)(this["DHI1"]));
            }
            set
            {
                this["DHI1"] = value;
            }
        }

        /// <summary>
        /// Changing DHI2 leaves DHI1 as it is, and the reverse holds too.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double DHI2
        {
            get
            {
                return ((double)(this["DHI2"]));
            }
            set
            {
                this["DHI2"] = value;
            }
        }

        /// <summary>
        /// The text "True" or "False" converts to the matching bool; this one starts true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisableInWorkshared
        {
            get
            {
                return ((bool)(this["DisableInWorkshared"]));
            }
            set
            {
                this["DisableInWorkshared"] = value;
            }
        }

        /// <summary>
        /// Starts true as well; the getter casts straight to bool.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisableSectionBox
        {
            get
            {
                return ((bool)(this["DisableSectionBox"]));
            }
            set
            {
                this["DisableSectionBox"] = value;
            }
        }

        /// <summary>
        /// DNI1 and DNI2 both default to 780 and GHI1 and GHI2 to 510; each pair is saved as two
        /// entries.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("780")]
        public double DNI1
        {
            get
            {
                return ((double)(this["DNI1"]));
            }
            set
            {
                this["DNI1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("780")]
        public double DNI2
        {
            get
            {
                return ((double)(this["DNI2"]));
            }
            set
            {
                this["DNI2"] = value;
            }
        }

        /// <summary>
        /// Starts false; the value stored under this key must be a bool for the getter's cast to
        /// succeed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ForceBestRoomPhase
        {
            get
            {
                return ((bool)(this["ForceBestRoomPhase"]));
            }
            set
            {
                this["ForceBestRoomPhase"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("510")]
        public double GHI1
        {
            get
            {
                return ((double)(this["GHI1"]));
            }
            set
            {
                this["GHI1"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("510")]
        public double GHI2
        {
            get
            {
                return ((double)(this["GHI2"]));
            }
            set
            {
                this["GHI2"] = value;
            }
        }

        /// <summary>
        /// LEED2009AnalysisPlaneHeight, LEED4AnalysisPlaneHeight and SDAAnalysisPlaneHeight all
        /// default to 30, while AnalysisPlaneHeight and SolarAccessPlaneHeight default to 32; all
        /// five are separate ints.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int LEED2009AnalysisPlaneHeight
        {
            get
            {
                return ((int)(this["LEED2009AnalysisPlaneHeight"]));
            }
            set
            {
                this["LEED2009AnalysisPlaneHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int LEED4AnalysisPlaneHeight
        {
            get
            {
                return ((int)(this["LEED4AnalysisPlaneHeight"]));
            }
            set
            {
                this["LEED4AnalysisPlaneHeight"] = value;
            }
        }

        /// <summary>
        /// Starts false, as do SavePointResultsLocal, SaveRawResultsLocal and the two UseLinked
        /// settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogDebugFile
        {
            get
            {
                return ((bool)(this["LogDebugFile"]));
            }
            set
            {
                this["LogDebugFile"] = value;
            }
        }

        /// <summary>
        /// Default 300.0; with UpperThreshold's 3000.0 the default range spans a factor of ten. The
        /// setters accept any pair, so keeping the lower value below the upper one is up to the
        /// code that sets them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double LowerThreshold
        {
            get
            {
                return ((double)(this["LowerThreshold"]));
            }
            set
            {
                this["LowerThreshold"] = value;
            }
        }

        /// <summary>
        /// LowerThresholdDF 2.0 and UpperThresholdDF 5.0 form a second, separate pair of doubles,
        /// and the same ordering rule applies to them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public double LowerThresholdDF
        {
            get
            {
                return ((double)(this["LowerThresholdDF"]));
            }
            set
            {
                this["LowerThresholdDF"] = value;
            }
        }

        /// <summary>
        /// An int, unlike the double thresholds; its default 3000 equals UpperThreshold's default
        /// in number, but the two are stored and changed separately.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public int LuxClip
        {
            get
            {
                return ((int)(this["LuxClip"]));
            }
            set
            {
                this["LuxClip"] = value;
            }
        }

        /// <summary>
        /// The bool settings from here through OverrideViewTemplate all start true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ManageDesignOptions
        {
            get
            {
                return ((bool)(this["ManageDesignOptions"]));
            }
            set
            {
                this["ManageDesignOptions"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ManagePhaseFilter
        {
            get
            {
                return ((bool)(this["ManagePhaseFilter"]));
            }
            set
            {
                this["ManagePhaseFilter"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OverrideBackgroundStyle
        {
            get
            {
                return ((bool)(this["OverrideBackgroundStyle"]));
            }
            set
            {
                this["OverrideBackgroundStyle"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OverrideLightingScheme
        {
            get
            {
                return ((bool)(this["OverrideLightingScheme"]));
            }
            set
            {
                this["OverrideLightingScheme"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OverrideViewTemplate
        {
            get
            {
                return ((bool)(this["OverrideViewTemplate"]));
            }
            set
            {
                this["OverrideViewTemplate"] = value;
            }
        }

        /// <summary>
        /// String setting; the getter returns the stored text unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProductVersion
        {
            get
            {
                return ((string)(this["ProductVersion"]));
            }
            set
            {
                this["ProductVersion"] = value;
            }
        }

        /// <summary>
        /// Starts false; it is saved independently of SaveRawResultsLocal below.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SavePointResultsLocal
        {
            get
            {
                return ((bool)(this["SavePointResultsLocal"]));
            }
            set
            {
                this["SavePointResultsLocal"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveRawResultsLocal
        {
            get
            {
                return ((bool)(this["SaveRawResultsLocal"]));
            }
            set
            {
                this["SaveRawResultsLocal"] = value;
            }
        }

        /// <summary>
        /// Default 30, matching the two LEED plane heights but kept as its own entry.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int SDAAnalysisPlaneHeight
        {
            get
            {
                return ((int)(this["SDAAnalysisPlaneHeight"]));
            }
            set
            {
                this["SDAAnalysisPlaneHeight"] = value;
            }
        }

        /// <summary>
        /// SDAAPct2Thresh 55 and SDAAPct3Thresh 75 are separate ints; the setters do not keep the
        /// first below the second.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("55")]
        public int SDAAPct2Thresh
        {
            get
            {
                return ((int)(this["SDAAPct2Thresh"]));
            }
            set
            {
                this["SDAAPct2Thresh"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("75")]
        public int SDAAPct3Thresh
        {
            get
            {
                return ((int)(this["SDAAPct3Thresh"]));
            }
            set
            {
                this["SDAAPct3Thresh"] = value;
            }
        }

        /// <summary>
        /// Int with default 300, the same number as LowerThreshold's default, but stored as an int
        /// rather than a double.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public int SDAIllumThresh
        {
            get
            {
                return ((int)(this["SDAIllumThresh"]));
            }
            set
            {
                this["SDAIllumThresh"] = value;
            }
        }

        /// <summary>
        /// Int with default 50, independent of the other sDA settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int SDAPctHrThresh
        {
            get
            {
                return ((int)(this["SDAPctHrThresh"]));
            }
            set
            {
                this["SDAPctHrThresh"] = value;
            }
        }

        /// <summary>
        /// Text returned as stored; no list of accepted names is checked here, so any string can be
        /// saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Perez")]
        public string SkyModel
        {
            get
            {
                return ((string)(this["SkyModel"]));
            }
            set
            {
                this["SkyModel"] = value;
            }
        }

        /// <summary>
        /// Defaults to midnight; SolarAccessStartTime and SolarAccessEndTime default to the same
        /// day at 09:00 and 15:00, six hours apart.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2010-12-21T00:00:00")]
        public global::System.DateTime SolarAccessDate
        {
            get
            {
                return ((global::System.DateTime)(this["SolarAccessDate"]));
            }
            set
            {
                this["SolarAccessDate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2010-12-21T15:00:00")]
        public global::System.DateTime SolarAccessEndTime
        {
            get
            {
                return ((global::System.DateTime)(this["SolarAccessEndTime"]));
            }
            set
            {
                this["SolarAccessEndTime"] = value;
            }
        }

        /// <summary>
        /// Default 4000, larger than the ASEIllumThresh default of 1000 and the SDAIllumThresh
        /// default of 300; each is a separate int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4000")]
        public int SolarAccessIllumThreshold
        {
            get
            {
                return ((int)(this["SolarAccessIllumThreshold"]));
            }
            set
            {
                this["SolarAccessIllumThreshold"] = value;
            }
        }

        /// <summary>
        /// Default 3; any int can be stored, including zero or negative values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int SolarAccessMinimumNmHours
        {
            get
            {
                return ((int)(this["SolarAccessMinimumNmHours"]));
            }
            set
            {
                this["SolarAccessMinimumNmHours"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32")]
        public int SolarAccessPlaneHeight
        {
            get
            {
                return ((int)(this["SolarAccessPlaneHeight"]));
            }
            set
            {
                this["SolarAccessPlaneHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2010-12-21T09:00:00")]
        public global::System.DateTime SolarAccessStartTime
        {
            get
            {
                return ((global::System.DateTime)(this["SolarAccessStartTime"]));
            }
            set
            {
                this["SolarAccessStartTime"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Synch3dViews
        {
            get
            {
                return ((bool)(this["Synch3dViews"]));
            }
            set
            {
                this["Synch3dViews"] = value;
            }
        }

        /// <summary>
        /// Free text with default "lux"; the thresholds above store bare numbers, and this string
        /// is saved beside them without any conversion here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("lux")]
        public string ThresholdUnit
        {
            get
            {
                return ((string)(this["ThresholdUnit"]));
            }
            set
            {
                this["ThresholdUnit"] = value;
            }
        }

        /// <summary>
        /// Starts true, as do Synch3dViews, TurnOffVisibility and UpdatePendingJobsOnOpen.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TrackModelChanges
        {
            get
            {
                return ((bool)(this["TrackModelChanges"]));
            }
            set
            {
                this["TrackModelChanges"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TurnOffVisibility
        {
            get
            {
                return ((bool)(this["TurnOffVisibility"]));
            }
            set
            {
                this["TurnOffVisibility"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpdatePendingJobsOnOpen
        {
            get
            {
                return ((bool)(this["UpdatePendingJobsOnOpen"]));
            }
            set
            {
                this["UpdatePendingJobsOnOpen"] = value;
            }
        }

        /// <summary>
        /// Double with default 3000.0, the upper half of the pair described at LowerThreshold.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public double UpperThreshold
        {
            get
            {
                return ((double)(this["UpperThreshold"]));
            }
            set
            {
                this["UpperThreshold"] = value;
            }
        }

        /// <summary>
        /// Double with default 5.0, the upper half of the pair described at LowerThresholdDF.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public double UpperThresholdDF
        {
            get
            {
                return ((double)(this["UpperThresholdDF"]));
            }
            set
            {
                this["UpperThresholdDF"] = value;
            }
        }

        /// <summary>
        /// UseLinkedFloors and UseLinkedRooms are separate bools, both false by default, so each
        /// can be turned on alone.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseLinkedFloors
        {
            get
            {
                return ((bool)(this["UseLinkedFloors"]));
            }
            set
            {
                this["UseLinkedFloors"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseLinkedRooms
        {
            get
            {
                return ((bool)(this["UseLinkedRooms"]));
            }
            set
            {
                this["UseLinkedRooms"] = value;
            }
        }
    }
}
