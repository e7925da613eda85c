/*
 * Assembles the solid building region from two wall material layers and their thicknesses,
 * optional mesh settings, a constant room temperature and the façade geometry. SolveInstance
 * requires both material Settings. It passes every other optional input as a nullable value, which
 * is null when GetData reported no data. BuildRegion tags a copy of each material with its layer
 * name and adds thickness entries to per-layer extrude dictionaries. It also merges the mesh
 * settings, writes the room temperature table and joins all input meshes into one STL mesh.
 * Everything goes into a single Setting, returned inside a BuildingRegion named "buildings".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using MetaFOAM;

namespace OutdoorPlus
{
    public class BuildingRegionCMP : GH_Component
    {
        public BuildingRegionCMP()
            : base("Building Region", "Building", "Build a solid building region for the UMF case: from the façade surface meshes, two material wall layers (outer + inner) are extruded inward to model heat and moisture transport through the building envelope.", "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }
        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.solidregion);
        public override Guid ComponentGuid => new Guid("81FB704C-2D67-4B51-8C38-5501ADAD3406");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Building Mesh", "Mesh", "Building façade surface meshes. The wall layers are extruded inward from these surfaces, so supply the outer building surfaces (not closed solids).", GH_ParamAccess.list);
            pManager.AddGenericParameter("Outer Material", "OM", "Material of the outer wall layer — the façade-side layer extruded inward from the mesh.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Inner Material", "IM", "Material of the inner wall layer — the interior-side layer behind the outer layer.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Outer Thickness", "OT", "Thickness of the outer wall layer, in meters. Optional; default is 0.1.", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Inner Thickness", "IT", "Thickness of the inner wall layer, in meters. Optional; default is 0.1.", GH_ParamAccess.item, 0.1);
            pManager.AddGenericParameter("Mesh Settings", "MeshSet", "Mesh refinement settings for the building region (from the Building Mesh Settings component).", GH_ParamAccess.item);
            pManager.AddNumberParameter("Building Temperature", "BT", "Constant interior room temperature (°C), imposed as the inner-wall boundary condition for the whole run. Optional; default is 22.", GH_ParamAccess.item, 22.0);

            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Building Region", "Building", "The building solid region; connect it to the UMF Case component's Building Region input.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Mesh> meshes = new List<Mesh>();
            Setting outMat = new Setting();
            Setting innerMat = new Setting();
            double outThick = 0.1;
            double innerThick = 0.1;
            Setting meshing = new Setting();
            double buildTemp = 22.0;
            // This name is both the region name and the subfolder used by the thickness and
            // temperature addresses.
            string name = "buildings";

            // An empty mesh list is not rejected here; it leads to an empty combined mesh.
            DA.GetDataList(0, meshes);
            // Without both materials, the component returns and sets no output.
            if (!DA.GetData(1, ref outMat)) { return; }
            if (!DA.GetData(2, ref innerMat)) { return; }
            bool hasOutThick = DA.GetData(3, ref outThick);
            bool hasInnerThick = DA.GetData(4, ref innerThick);
            bool hasMeshing = DA.GetData(5, ref meshing);
            bool hasBuildTemp = DA.GetData(6, ref buildTemp);

            // An optional input becomes null when its GetData returned false. In that case
            // BuildRegion writes no entry for it, rather than writing the local default.
            DA.SetData(0, BuildRegion(
                meshes, outMat, innerMat,
                hasOutThick ? (double?)outThick : null,
                hasInnerThick ? (double?)innerThick : null,
                hasMeshing ? meshing : null,
                hasBuildTemp ? (double?)buildTemp : null,
                name));
        }

        public static BuildingRegion BuildRegion(
            IEnumerable<Mesh> meshes, Setting outMat, Setting innerMat,
            double? outThick, double? innerThick,
            Setting meshing, double? buildTemp, string name)
        {
            // Tag the first entry of each material setting with a layer-specific
            // name before merging.
            Setting setting = new Setting();
            // Each material must contain at least one entry whose value is a Foamonary. First()
            // throws on an empty Setting, and a non-Foamonary value leaves the cast null.
            // The name is added to copies, so the caller's settings stay as they are, and one
            // material connected to both layers is tagged once for each.
            outMat = outMat.Copy();
            innerMat = innerMat.Copy();
            Foamonary outerMaterialDict = outMat.Entries.First().Value as Foamonary;
            // The tag buildings_layer1 matches the extrudeMeshDict_buildings_layer1 file that
            // receives the outer thickness below. The inner material pairs with layer2 in the same
            // way.
            outerMaterialDict.AddValue("name", "buildings_layer1");
            // The tagged copy is merged in, with the outer material added before the inner one.
            setting.AddSetting(outMat);

            Foamonary innerMaterialDict = innerMat.Entries.First().Value as Foamonary;
            innerMaterialDict.AddValue("name", "buildings_layer2");
            setting.AddSetting(innerMat);

            if (outThick.HasValue)
            {
                // The thickness is written as text using the invariant culture, so 0.1 becomes
                // "0.1" in every locale. The inner layer below follows the same pattern.
                setting.AddEntry(new Entry(
                    new Address(TopFolder.system, name, "extrudeMeshDict_buildings_layer1"),
                    new EntryKey("linearNormalCoeffs", "thickness"),
                    outThick.Value.ToString(CultureInfo.InvariantCulture),
                    false));
            }
            if (innerThick.HasValue)
            {
                setting.AddEntry(new Entry(
                    new Address(TopFolder.system, name, "extrudeMeshDict_buildings_layer2"),
                    new EntryKey("linearNormalCoeffs", "thickness"),
                    innerThick.Value.ToString(CultureInfo.InvariantCulture),
                    false));
            }
            // The mesh settings are merged after the materials and the thicknesses.
            if (meshing != null) { setting.AddSetting(meshing); }

            // building room temperature
            if (buildTemp.HasValue)
            {
                // Converts Celsius to a Kelvin string. The default of 22 °C corresponds to 295.15
                // K.
                string tempK = MaterialHelper.CelsiusToKelvinString(buildTemp.Value);
                // Writes a single row under the key "0", pairing 0 with the Kelvin text inside
                // parentheses.
                Entry roomTemperature = new Entry(
                    new Address(TopFolder.zero, name, "T_room.dat"),
                    new EntryKey(new string[] { "0" }),
                    "(0   " + tempK + ")",
                    false);
                setting.AddEntry(roomTemperature);
            }

            // make the building meshes
            Mesh buildingMeshes = new Mesh();
            foreach (Mesh item in meshes)
            {
                // Any null mesh in the list stops the whole build with an exception.
                if (item == null) { throw new Exception("No mesh given"); }
                // Append merges each mesh into one combined mesh, so all buildings end up in a
                // single geometry.
                buildingMeshes.Append(item);
            }
            // The combined Rhino mesh is converted to the STL form stored in the region.
            var buildingSTL = UMFUtil.RhinoMeshToSTLMesh(buildingMeshes);

            return new BuildingRegion(name, setting, buildingSTL);
        }
    }
}
