namespace PhoenixLibrary.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc. Public, because
    ///   the program and the control library read these strings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PhoenixLibrary.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string MAIN_TITLE {
            get { return ResourceManager.GetString("MAIN_TITLE", resourceCulture); }
        }

        public static string NoSuitablePortFoundMessage {
            get { return ResourceManager.GetString("NoSuitablePortFoundMessage", resourceCulture); }
        }

        public static string NoSuitablePortFoundTitle {
            get { return ResourceManager.GetString("NoSuitablePortFoundTitle", resourceCulture); }
        }

        public static string ErrorOpeningMeterTitle {
            get { return ResourceManager.GetString("ErrorOpeningMeterTitle", resourceCulture); }
        }

        public static string MeterDisconnectedTitle {
            get { return ResourceManager.GetString("MeterDisconnectedTitle", resourceCulture); }
        }

        public static string MeterDisconnectedMessage {
            get { return ResourceManager.GetString("MeterDisconnectedMessage", resourceCulture); }
        }

        public static string SystemRestoreTitle {
            get { return ResourceManager.GetString("SystemRestoreTitle", resourceCulture); }
        }

        public static string SystemRestoreMessage {
            get { return ResourceManager.GetString("SystemRestoreMessage", resourceCulture); }
        }

        public static string SearchingForMeter {
            get { return ResourceManager.GetString("SearchingForMeter", resourceCulture); }
        }

        public static string SearchingForSensor {
            get { return ResourceManager.GetString("SearchingForSensor", resourceCulture); }
        }

        public static string InspectingSensor {
            get { return ResourceManager.GetString("InspectingSensor", resourceCulture); }
        }

        public static string StatusCalculating {
            get { return ResourceManager.GetString("StatusCalculating", resourceCulture); }
        }

        public static string StatusSearching {
            get { return ResourceManager.GetString("StatusSearching", resourceCulture); }
        }

        public static string AddWavelengthConflictMessage {
            get { return ResourceManager.GetString("AddWavelengthConflictMessage", resourceCulture); }
        }

        public static string AddWavelengthConflictTitle {
            get { return ResourceManager.GetString("AddWavelengthConflictTitle", resourceCulture); }
        }

        public static string AddWavelengthRangeErrorMessage {
            get { return ResourceManager.GetString("AddWavelengthRangeErrorMessage", resourceCulture); }
        }

        public static string AddingWavelengthMessage {
            get { return ResourceManager.GetString("AddingWavelengthMessage", resourceCulture); }
        }

        public static string AddingWavelengthTitle {
            get { return ResourceManager.GetString("AddingWavelengthTitle", resourceCulture); }
        }
    }
}
