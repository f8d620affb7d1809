/*
 * Typed per-user settings for the GUI, held in one shared instance exposed as Default. Each
 * property reads and writes the ApplicationSettingsBase store under its own name and casts the
 * value to the declared type. Until a value is stored, the string in DefaultSettingValueAttribute
 * is converted and used instead. Changes last across runs only when Save is called on the
 * instance.
 */
namespace MathildaCrossHatchGUI.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized; the
        /// static initializer creates it once per process.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User scope makes the setting writable at run time and stored per user; the string "0"
        /// becomes int 0 when nothing is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VectorsInPack {
            get {
                // The indexer key must match the property name exactly; the cast throws if the
                // stored value has another type.
                return ((int)(this["VectorsInPack"]));
            }
            set {
                // Assigning through the indexer raises the base class's SettingChanging and
                // PropertyChanged events, so bindings to Default see the change.
                this["VectorsInPack"] = value;
            }
        }
        
        /// <summary>
        /// The default string is used as is; nothing here checks its format.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("192.168.18.212")]
        public string TriggerIp {
            get {
                return ((string)(this["TriggerIp"]));
            }
            set {
                this["TriggerIp"] = value;
            }
        }
        
        /// <summary>
        /// The string "True" is converted to true, so UseTrigger starts enabled, while EnableUart
        /// below starts disabled.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseTrigger {
            get {
                return ((bool)(this["UseTrigger"]));
            }
            set {
                this["UseTrigger"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableUart {
            get {
                return ((bool)(this["EnableUart"]));
            }
            set {
                this["EnableUart"] = value;
            }
        }
        
        /// <summary>
        /// No range is enforced on these int settings, so zero or negative values can be stored and
        /// returned.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int AdcFrequencyMhz {
            get {
                return ((int)(this["AdcFrequencyMhz"]));
            }
            set {
                this["AdcFrequencyMhz"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int TxDurationPi {
            get {
                return ((int)(this["TxDurationPi"]));
            }
            set {
                this["TxDurationPi"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int CtpEmuPeriodUs {
            get {
                return ((int)(this["CtpEmuPeriodUs"]));
            }
            set {
                this["CtpEmuPeriodUs"] = value;
            }
        }
        
        /// <summary>
        /// RandomDelay and ConstantDelay are independent settings; nothing relates their values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000")]
        public int RandomDelay {
            get {
                return ((int)(this["RandomDelay"]));
            }
            set {
                this["RandomDelay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int ConstantDelay {
            get {
                return ((int)(this["ConstantDelay"]));
            }
            set {
                this["ConstantDelay"] = value;
            }
        }
        
        /// <summary>
        /// Like VectorsInPack, this defaults to 0 until a value is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VectorCountToAverage {
            get {
                return ((int)(this["VectorCountToAverage"]));
            }
            set {
                this["VectorCountToAverage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("150")]
        public int TransducerGap {
            get {
                return ((int)(this["TransducerGap"]));
            }
            set {
                this["TransducerGap"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 1024, the same value AscanViewModel uses for its initial X range.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int AscanLength {
            get {
                return ((int)(this["AscanLength"]));
            }
            set {
                this["AscanLength"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("192.168.1.2")]
        public string Ip {
            get {
                return ((string)(this["Ip"]));
            }
            set {
                this["Ip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int ZonderVoltage {
            get {
                return ((int)(this["ZonderVoltage"]));
            }
            set {
                this["ZonderVoltage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int TransducerFrequencyKhz {
            get {
                return ((int)(this["TransducerFrequencyKhz"]));
            }
            set {
                this["TransducerFrequencyKhz"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 10 when nothing is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int Gain {
            get {
                return ((int)(this["Gain"]));
            }
            set {
                this["Gain"] = value;
            }
        }
    }
}
