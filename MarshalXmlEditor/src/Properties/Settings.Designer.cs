namespace Marshal.XmlEditor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.selvoro.com/pagelink.aspx?FN=MarshalXmlEditor")]
        public string helpurl {
            get {
                return ((string)(this["helpurl"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"
                  @page { size: auto; margin:.5in .5in .5in .5in; }
                  body { font-family: verdana,arial,helvetica,sans-serif; font-size: .7em; margin: 0px; }
                  .assemblyName { font-size: 1.4em; color: blue; }
                  .assemblyLocation { font-size: .9em; white-space: nowrap; }
                  .assemblyFullName { font-size: .9em; white-space: nowrap; }
                  .classes { padding-top: 0.9em; }
                  .noclasses { padding-top: 3em; }
                  .assemblyClass { margin-bottom: .9em; page-break-inside: avoid; }
                  .classHeader { margin-bottom: .5em; }
                  .className { font-size: 1.2em; color: blue; }
                  .classAttr { }
                  .method { margin-bottom: .5em;  }
                  .methodName { float: left; width: 8em; }
                  .methodDesc { float: left; }
                  .methodAttr { clear:both; margin-left: 8em; }")]
        public string CSS {
            get {
                return ((string)(this["CSS"]));
            }
        }
    }
}
