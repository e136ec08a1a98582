namespace LormeDor.Front.DrariLin.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("45add542-05ec-4d97-b15b-77d6317d5261")]
        public global::System.Guid DiscountNamePlusId {
            get {
                return ((global::System.Guid)(this["DiscountNamePlusId"]));
            }
            set {
                this["DiscountNamePlusId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid OrgId {
            get {
                return ((global::System.Guid)(this["OrgId"]));
            }
            set {
                this["OrgId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("34ebd6df-de6e-4608-9fb6-143561b58520")]
        public global::System.Guid DiscountNameMinusId {
            get {
                return ((global::System.Guid)(this["DiscountNameMinusId"]));
            }
            set {
                this["DiscountNameMinusId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int TimerDeliveryByIdSecond {
            get {
                return ((int)(this["TimerDeliveryByIdSecond"]));
            }
            set {
                this["TimerDeliveryByIdSecond"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<api-login>")]
        public string TRNApiLogin {
            get {
                return ((string)(this["TRNApiLogin"]));
            }
            set {
                this["TRNApiLogin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api-eu.iiko.services")]
        public string TRNBaseURL {
            get {
                return ((string)(this["TRNBaseURL"]));
            }
            set {
                this["TRNBaseURL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<user-pin>")]
        public string IikoUserPin {
            get {
                return ((string)(this["IikoUserPin"]));
            }
            set {
                this["IikoUserPin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public decimal MaxCorrectionSum {
            get {
                return ((decimal)(this["MaxCorrectionSum"]));
            }
            set {
                this["MaxCorrectionSum"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <string>76067ea3-356f-eb93-9d14-1fa00d082c4e</string>
  <string>5b1508f9-fe5b-d6af-cb8d-043af587d5c2</string>
  <string>e34edc1e-f5d7-407a-8ccd-793d167e49eb</string>
  <string>7b438b03-baa4-4701-8806-2003687392a9</string>
  <string>6290075e-7442-4101-beee-dfb3729d329e</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection IncludedOrderTypesIds {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["IncludedOrderTypesIds"]));
            }
            set {
                this["IncludedOrderTypesIds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <string>59581e19-a2a6-b14f-2f06-e3cb78fe7311</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection IncludedPaymentTypesIds {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["IncludedPaymentTypesIds"]));
            }
            set {
                this["IncludedPaymentTypesIds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int СorrectionAttemptsNumber {
            get {
                return ((int)(this["СorrectionAttemptsNumber"]));
            }
            set {
                this["СorrectionAttemptsNumber"] = value;
            }
        }
    }
}
