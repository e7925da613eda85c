/*
 * Builds a canopy RadMaterial from reflectivity, emissivity and an optional Radiance material
 * string, and outputs it for the Material input of the MRT Surface component.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Radiance.CMP
{
    /// <summary>
    /// "Tree Settings" — thermal+optical material properties for an MRT tree surface (canopy).
    /// </summary>
    public class TreeSettingsCMP : GH_Component
    {
        public TreeSettingsCMP() : base(
            "Tree Settings",
            "Tree",
            "Canopy material properties for an MRT tree surface.",
            "Eddy3D",
            "07 | MRT")
        { }

        public override Guid ComponentGuid => new Guid("C3E4A5B6-7283-4940-9C5D-6E7F80A1B2C3");
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon
        {
            get
            {
                var bytes = Properties.Resources.Eddy_MRT_Tree_Settings;
                if (bytes == null) return null;
                return new Bitmap(new System.IO.MemoryStream(bytes));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Reflectivity", "R", "Canopy shortwave reflectivity 0–1.", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("Emissivity", "E", "Canopy longwave emissivity 0–1.", GH_ParamAccess.item, 0.95);
            pManager.AddTextParameter("Radiance Material", "RadMat", "Optional custom Radiance material string for the tree canopy.", GH_ParamAccess.item, "");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Material", "Mat", "Tree/canopy material for the MRT Surface component's Material input.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // These locals start at the same values as the registered input defaults, so the
            // material is the same whether the defaults arrive through GetData or the locals are
            // left untouched.
            double reflectivity = 0.2, emissivity = 0.95;
            string radMat = "";
            da.GetData(0, ref reflectivity);
            da.GetData(1, ref emissivity);
            da.GetData(2, ref radMat);

            // Only reflectance is clamped, so 1.3 becomes 1.0 and -0.1 becomes 0.0, while
            // emissivity passes through unchecked. MRT Surface copies Reflectance onto each
            // polygon and attaches the whole material to its output.
            var mat = new RadMaterial
            {
                Reflectance = Math.Max(0.0, Math.Min(1.0, reflectivity)),
                Emissivity = emissivity,
                RadianceMaterial = radMat,
            };
            // The object is wrapped in GH_ObjectWrapper so that it can travel through a generic
            // parameter, and MRT Surface unwraps it before casting it back to RadMaterial.
            da.SetData(0, new GH_ObjectWrapper(mat));
        }
    }
}
