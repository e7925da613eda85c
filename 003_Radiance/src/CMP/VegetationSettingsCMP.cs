/*
 * Collects plant-canopy parameters from the inputs and packs them into one RadMaterial for the MRT
 * Surface material input. The registered input defaults are repeated in SolveInstance, so the
 * values match whether or not an input is connected. The material carries the leaf properties as
 * given, a general reflectance and emissivity derived from the leaf values, and an optional
 * Radiance material string that is empty when none is supplied.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Radiance.CMP
{
    /// <summary>
    /// Configures vegetation/canopy properties for MRT&nbsp;Surface: plant/leaf properties
    /// and (optionally) a custom Radiance material.
    /// </summary>
    public class VegetationSettingsCMP : GH_Component
    {
        public VegetationSettingsCMP()
            : base("Vegetation Settings", "Vegetation",
                "Leaf/canopy material properties for an MRT vegetation surface.",
                "Eddy3D", "07 | MRT") { }

        public override Guid ComponentGuid =>
            new Guid("B2D3F4A5-6172-4839-8B4C-5D6E7F80A1B2");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                byte[] data = Properties.Resources.Eddy_MRT_Vegetation;
                if (data == null) return null;
                using (var ms = new System.IO.MemoryStream(data))
                    return new System.Drawing.Bitmap(ms);
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Height Plants", "HP",
                "Height of plants (m).", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("LeafAreaIndex", "LAI",
                "Leaf area index (dimensionless).", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("LeafReflectivity", "LR",
                "Leaf reflectivity 0–1.", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("LeafEmissivity", "LE",
                "Leaf emissivity 0–1.", GH_ParamAccess.item, 0.95);
            pManager.AddNumberParameter("MinStomatalResistance", "MSR",
                "Minimum stomatal resistance (s/m).", GH_ParamAccess.item, 180.0);
            pManager.AddTextParameter("Radiance Material", "RadMat",
                "Optional custom Radiance material string.", GH_ParamAccess.item, "");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Material", "Mat",
                "Vegetation material for the MRT Surface component's Material input.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // These match the defaults registered in RegisterInputParams and should be kept in
            // step, since GetData leaves a variable untouched when it returns no data.
            double hp = 0.5, lai = 5.0, lr = 0.2, le = 0.95, msr = 180.0;
            string rad = "";

            da.GetData(0, ref hp);
            da.GetData(1, ref lai);
            da.GetData(2, ref lr);
            da.GetData(3, ref le);
            da.GetData(4, ref msr);
            da.GetData(5, ref rad);

            // Only the general Reflectance is clamped to 0–1: LR = 1.3 gives Reflectance 1.0 while
            // LeafReflectivity keeps 1.3. Emissivity is passed through unclamped in both of its
            // fields.
            var mat = new RadMaterial
            {
                HeightOfPlants = hp,
                LeafAreaIndex = lai,
                LeafReflectivity = lr,
                LeafEmissivity = le,
                MinStomatalResistance = msr,
                Reflectance = Math.Max(0.0, Math.Min(1.0, lr)),
                Emissivity = le,
                RadianceMaterial = rad
            };

            // Wrapped so the generic output can carry the RadMaterial object to a downstream
            // component.
            da.SetData(0, new GH_ObjectWrapper(mat));
        }
    }
}
