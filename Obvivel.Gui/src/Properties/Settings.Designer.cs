namespace Obvivel.Gui.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.5.0.0")]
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
        public bool IsAutoMinimize {
            get {
                return ((bool)(this["IsAutoMinimize"]));
            }
            set {
                this["IsAutoMinimize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowHelpOnStartup {
            get {
                return ((bool)(this["ShowHelpOnStartup"]));
            }
            set {
                this["ShowHelpOnStartup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsUpgrade {
            get {
                return ((bool)(this["IsUpgrade"]));
            }
            set {
                this["IsUpgrade"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowExportButton {
            get {
                return ((bool)(this["ShowExportButton"]));
            }
            set {
                this["ShowExportButton"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"
          <CustomTypeName xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <Parts>
              <CustomTypeNamePart>
                <PredefinedField>
                  <Key>RevitFamilyTypeName</Key>
                  <Title>Default Name</Title>
                </PredefinedField>
              </CustomTypeNamePart>
              <CustomTypeNamePart>
                <PredefinedField>
                  <Key>Model</Key>
                  <Title>Model Number</Title>
                </PredefinedField>
              </CustomTypeNamePart>
            </Parts>
          </CustomTypeName>
        ")]
        public global::Obvivel.Gui.Models.CustomTypeName CeilingNameFields {
            get {
                return ((global::Obvivel.Gui.Models.CustomTypeName)(this["CeilingNameFields"]));
            }
            set {
                this["CeilingNameFields"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"
          <CustomTypeName xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <Parts>
              <CustomTypeNamePart>
                <PredefinedField>
                  <Key>RevitFamilyTypeName</Key>
                  <Title>Default Name</Title>
                </PredefinedField>
              </CustomTypeNamePart>
              <CustomTypeNamePart>
                <PredefinedField>
                  <Key>Model</Key>
                  <Title>Model Number</Title>
                </PredefinedField>
              </CustomTypeNamePart>
            </Parts>
          </CustomTypeName>
        ")]
        public global::Obvivel.Gui.Models.CustomTypeName WallNameFields {
            get {
                return ((global::Obvivel.Gui.Models.CustomTypeName)(this["WallNameFields"]));
            }
            set {
                this["WallNameFields"] = value;
            }
        }
    }
}
