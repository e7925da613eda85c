namespace Radiance.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("Radiance.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static byte[] Eddy3D_install => (byte[])ResourceManager.GetObject("Eddy3D_install");
        
        internal static byte[] Eddy_MRT_Surface_Settings => (byte[])ResourceManager.GetObject("Eddy_MRT_Surface_Settings");
        
        internal static byte[] Eddy_MRT_Sim_Settings => (byte[])ResourceManager.GetObject("Eddy_MRT_Sim_Settings");
        
        internal static byte[] Eddy_MRT_System => (byte[])ResourceManager.GetObject("Eddy_MRT_System");
        
        internal static byte[] Eddy_MRT_Tree_Settings => (byte[])ResourceManager.GetObject("Eddy_MRT_Tree_Settings");
        
        internal static byte[] Eddy_MRT_Vegetation => (byte[])ResourceManager.GetObject("Eddy_MRT_Vegetation");
        
        internal static byte[] Eddy_SensorFromMesh => (byte[])ResourceManager.GetObject("Eddy_SensorFromMesh");
        
        internal static byte[] Eddy_calUTCI => (byte[])ResourceManager.GetObject("Eddy_calUTCI");
    }
}
