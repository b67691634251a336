namespace Lanvevo.AntiMalware.UI.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Lanvevo.AntiMalware.UI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap imgSuccess => (System.Drawing.Bitmap)ResourceManager.GetObject("imgSuccess");
        
        internal static System.Drawing.Bitmap imgInfo => (System.Drawing.Bitmap)ResourceManager.GetObject("imgInfo");
        
        internal static System.Drawing.Bitmap imgWarning => (System.Drawing.Bitmap)ResourceManager.GetObject("imgWarning");
        
        internal static System.Drawing.Bitmap imgError => (System.Drawing.Bitmap)ResourceManager.GetObject("imgError");
        
        internal static System.Drawing.Bitmap imgClose => (System.Drawing.Bitmap)ResourceManager.GetObject("imgClose");
    }
}
