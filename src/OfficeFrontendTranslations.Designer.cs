namespace OfficeFrontend {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class OfficeFrontendTranslations {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal OfficeFrontendTranslations() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OfficeFrontend.OfficeFrontendTranslations", typeof(OfficeFrontendTranslations).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CHANGE_READONLY {
            get {
                return ResourceManager.GetString("CHANGE_READONLY", resourceCulture);
            }
        }
        
        internal static string ERROR_FORMAT {
            get {
                return ResourceManager.GetString("ERROR_FORMAT", resourceCulture);
            }
        }
        
        internal static string FILE_IS_READONLY {
            get {
                return ResourceManager.GetString("FILE_IS_READONLY", resourceCulture);
            }
        }
        
        internal static string FILES_ARE_IDENTICAL {
            get {
                return ResourceManager.GetString("FILES_ARE_IDENTICAL", resourceCulture);
            }
        }
        
        internal static string HISTORY_CURRENT_DOCUMENT {
            get {
                return ResourceManager.GetString("HISTORY_CURRENT_DOCUMENT", resourceCulture);
            }
        }
        
        internal static string MSG_CAPTION {
            get {
                return ResourceManager.GetString("MSG_CAPTION", resourceCulture);
            }
        }
        
        internal static string OFFICE_NOT_WK {
            get {
                return ResourceManager.GetString("OFFICE_NOT_WK", resourceCulture);
            }
        }
        
        internal static string READONLY_CHANGED {
            get {
                return ResourceManager.GetString("READONLY_CHANGED", resourceCulture);
            }
        }
        
        internal static string SAVE_FOR_ADD {
            get {
                return ResourceManager.GetString("SAVE_FOR_ADD", resourceCulture);
            }
        }
        
        internal static string STATUS_CI {
            get {
                return ResourceManager.GetString("STATUS_CI", resourceCulture);
            }
        }
        
        internal static string STATUS_CO {
            get {
                return ResourceManager.GetString("STATUS_CO", resourceCulture);
            }
        }
        
        internal static string STATUS_NO_CONNECTION {
            get {
                return ResourceManager.GetString("STATUS_NO_CONNECTION", resourceCulture);
            }
        }
        
        internal static string STATUS_PRIVATE {
            get {
                return ResourceManager.GetString("STATUS_PRIVATE", resourceCulture);
            }
        }
        
        internal static string UPDATE_CHANGED {
            get {
                return ResourceManager.GetString("UPDATE_CHANGED", resourceCulture);
            }
        }
    }
}
