namespace Indoor.CMP.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Indoor.CMP.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static byte[] Eddy_Indoor__Indoor_CO2Emitter => (byte[])ResourceManager.GetObject("Eddy_Indoor__Indoor_CO2Emitter");
        
        internal static byte[] Eddy_Indoor__Indoor_ViralEmitter => (byte[])ResourceManager.GetObject("Eddy_Indoor__Indoor_ViralEmitter");
        
        internal static byte[] indoor_wall => (byte[])ResourceManager.GetObject("indoor_wall");
    }
}
