namespace PhoenixConnection.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FirstTimeAfterInstall {
            get {
                return ((bool)(this["FirstTimeAfterInstall"]));
            }
            set {
                this["FirstTimeAfterInstall"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MainWinLocAndSize {
            get {
                return ((string)(this["MainWinLocAndSize"]));
            }
            set {
                this["MainWinLocAndSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MainGridLayout {
            get {
                return ((string)(this["MainGridLayout"]));
            }
            set {
                this["MainGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StatisticsSettings {
            get {
                return ((string)(this["StatisticsSettings"]));
            }
            set {
                this["StatisticsSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectionCursors {
            get {
                return ((string)(this["SelectionCursors"]));
            }
            set {
                this["SelectionCursors"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ViewModelSettings {
            get {
                return ((string)(this["ViewModelSettings"]));
            }
            set {
                this["ViewModelSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PulseAnalysisOptions {
            get {
                return ((string)(this["PulseAnalysisOptions"]));
            }
            set {
                this["PulseAnalysisOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataLoggingSettings {
            get {
                return ((string)(this["DataLoggingSettings"]));
            }
            set {
                this["DataLoggingSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedPort {
            get {
                return ((string)(this["SelectedPort"]));
            }
            set {
                this["SelectedPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedRibbonTab {
            get {
                return ((int)(this["SelectedRibbonTab"]));
            }
            set {
                this["SelectedRibbonTab"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int GraphicsPanelSelectedTabIndex {
            get {
                return ((int)(this["GraphicsPanelSelectedTabIndex"]));
            }
            set {
                this["GraphicsPanelSelectedTabIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CommandHistory {
            get {
                return ((string)(this["CommandHistory"]));
            }
            set {
                this["CommandHistory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CommandFavorites {
            get {
                return ((string)(this["CommandFavorites"]));
            }
            set {
                this["CommandFavorites"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HistogramSettings {
            get {
                return ((string)(this["HistogramSettings"]));
            }
            set {
                this["HistogramSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int NumberResolution {
            get {
                return ((int)(this["NumberResolution"]));
            }
            set {
                this["NumberResolution"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TuningControlChartType {
            get {
                return ((int)(this["TuningControlChartType"]));
            }
            set {
                this["TuningControlChartType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint MeasurementPanelChoice {
            get {
                return ((uint)(this["MeasurementPanelChoice"]));
            }
            set {
                this["MeasurementPanelChoice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnablePollingThread {
            get {
                return ((bool)(this["EnablePollingThread"]));
            }
            set {
                this["EnablePollingThread"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableContinuousUpdates {
            get {
                return ((bool)(this["EnableContinuousUpdates"]));
            }
            set {
                this["EnableContinuousUpdates"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StopOnMissingSamples {
            get {
                return ((bool)(this["StopOnMissingSamples"]));
            }
            set {
                this["StopOnMissingSamples"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UploadSequenceIDs {
            get {
                return ((bool)(this["UploadSequenceIDs"]));
            }
            set {
                this["UploadSequenceIDs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveBinaryData {
            get {
                return ((bool)(this["SaveBinaryData"]));
            }
            set {
                this["SaveBinaryData"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TimestampsAreSeqId {
            get {
                return ((bool)(this["TimestampsAreSeqId"]));
            }
            set {
                this["TimestampsAreSeqId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PeriodAsFrequency {
            get {
                return ((bool)(this["PeriodAsFrequency"]));
            }
            set {
                this["PeriodAsFrequency"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PeriodFiltered {
            get {
                return ((bool)(this["PeriodFiltered"]));
            }
            set {
                this["PeriodFiltered"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TranscriptWindowLocationAndSize {
            get {
                return ((string)(this["TranscriptWindowLocationAndSize"]));
            }
            set {
                this["TranscriptWindowLocationAndSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TranscriptWindowIsOpen {
            get {
                return ((bool)(this["TranscriptWindowIsOpen"]));
            }
            set {
                this["TranscriptWindowIsOpen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ErrorWindowLocationAndSize {
            get {
                return ((string)(this["ErrorWindowLocationAndSize"]));
            }
            set {
                this["ErrorWindowLocationAndSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DetailsWindowLocAndSize {
            get {
                return ((string)(this["DetailsWindowLocAndSize"]));
            }
            set {
                this["DetailsWindowLocAndSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PulseAnalysisSettingsWindowLocAndSize {
            get {
                return ((string)(this["PulseAnalysisSettingsWindowLocAndSize"]));
            }
            set {
                this["PulseAnalysisSettingsWindowLocAndSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedSensorType {
            get {
                return ((int)(this["SelectedSensorType"]));
            }
            set {
                this["SelectedSensorType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ExportFilterIndex {
            get {
                return ((int)(this["ExportFilterIndex"]));
            }
            set {
                this["ExportFilterIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PreviousImportExportSettingsFilename {
            get {
                return ((string)(this["PreviousImportExportSettingsFilename"]));
            }
            set {
                this["PreviousImportExportSettingsFilename"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PreviousImportFilename {
            get {
                return ((string)(this["PreviousImportFilename"]));
            }
            set {
                this["PreviousImportFilename"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PreviousExportFilename {
            get {
                return ((string)(this["PreviousExportFilename"]));
            }
            set {
                this["PreviousExportFilename"] = value;
            }
        }
    }
}
