/*
 * Turns a list of Breps into a tagged radiation surface for the MRT component. SolveInstance reads
 * the inputs and meshes each Brep through RadIngest at the requested patch size. It appends every
 * sub-mesh into one combined mesh and converts each sub-mesh into RadPolygons that carry the
 * surface type and simulation mode. An optional RadMaterial then overrides the polygons'
 * reflectance, and an optional temperature list is expanded by BuildAnnualSeries into an hourly
 * annual array attached to every polygon. The polygons, the combined mesh and the material are
 * wrapped in an MrtSurface, and the mesh is also output for preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Radiance.CMP
{
    /// <summary>
    /// "MRT Surface" — mesh a Brep into a tagged radiation surface (building / ground / vegetation /
    /// tree) for MRT analysis. Wire the EnergyPlus MRT "Outdoor Surface Temperature" output into the
    /// Temperature input to drive the longwave MRT with measured surface temperatures.
    /// </summary>
    public class MrtSurfaceCMP : GH_Component
    {
        /// <summary>
        /// 365 days of 24 hours gives 8760; a longer temperature input is cut to its first 8760
        /// values.
        /// </summary>
        private const int HoursPerYear = 365 * 24;

        public MrtSurfaceCMP() : base(
            "MRT Surface",
            "Surface",
            "Mesh Breps into a tagged radiation surface for an MRT analysis.",
            "Eddy3D",
            "07 | MRT")
        { }

        public override Guid ComponentGuid => new Guid("B6A1F2C0-3D4E-4F50-9A11-1C2D3E4F5A60");
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon
        {
            get
            {
                // If the resource is missing, the component shows no icon
                // instead of throwing.
                var bytes = Properties.Resources.Eddy_MRT_Surface_Settings;
                if (bytes == null) return null;
                return new Bitmap(new System.IO.MemoryStream(bytes));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Geometry", "G", "Surface geometry to mesh.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Type", "T",
                "Surface type: 0 Building, 1 Ground, 2 Vegetation, 3 Tree.", GH_ParamAccess.item, (int)RadiationSurfaceType.Building);
            pManager.AddBooleanParameter("Simulated", "S",
                "True if the surface temperature is solved; false treats it as ambient.", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Patch Size", "P",
                "Target mesh patch edge length (m) for view-factor resolution.", GH_ParamAccess.item, 3.0);
            pManager.AddGenericParameter("Material", "Mat",
                "Optional material from a Surface / Vegetation / Tree Settings component; overrides the default reflectance / Radiance material for this surface.", GH_ParamAccess.item);
            // Index 4 is the Material input registered just above, because indices follow
            // registration order; inserting an input earlier would shift this index, the index 5
            // below and every GetData index in SolveInstance.
            pManager[4].Optional = true;
            pManager.AddNumberParameter("Temperature", "Tsrf",
                "Optional fixed surface temperature (°C) for the longwave MRT — one value (held all year) or an 8760-hour series. When set, this surface uses the given temperature instead of the EnergyPlus solve or ambient (overrides Simulated). Leave empty to keep Simulated/Ambient.",
                GH_ParamAccess.list);
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Surface", "S", "Tagged radiation surface for the MRT component.", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "M", "The meshed surface (preview).", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            var breps = new List<Brep>();
            // Missing or empty geometry ends the solve with no output and no runtime message.
            if (!da.GetDataList(0, breps) || breps.Count == 0) return;

            int type = (int)RadiationSurfaceType.Building;
            da.GetData(1, ref type);

            bool simulated = true;
            da.GetData(2, ref simulated);

            double patch = 3.0;
            da.GetData(3, ref patch);

            // Optional RadMaterial from a Surface / Vegetation / Tree Settings component.
            object matObj = null; da.GetData(4, ref matObj);
            // A generic parameter delivers custom objects inside GH_ObjectWrapper, so it is
            // unwrapped before the cast; any object that is not a RadMaterial leaves rad null, and
            // the default reflectance stays.
            if (matObj is GH_ObjectWrapper wrapper) matObj = wrapper.Value;
            var rad = matObj as RadMaterial;

            var tempList = new List<double>();
            da.GetDataList(5, tempList);
            float[] fixedTemp = null;
            if (tempList.Count > 0)
            {
                // For example, 24 values raise this warning and BuildAnnualSeries then holds the
                // first one all year; 9000 values also warn, but they are trimmed to the first
                // 8760 rather than held.
                if (tempList.Count != 1 && tempList.Count != HoursPerYear)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Temperature expects 1 value (held all year) or {HoursPerYear} hourly values; got {tempList.Count}. Holding the first value for every hour.");
                fixedTemp = BuildAnnualSeries(tempList);
            }

            // Out-of-range codes are clamped rather than rejected: 7 becomes 3 (Tree) and -2
            // becomes 0 (Building).
            if (type < 0 || type > 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Type must be 0-3; clamping.");
                type = Math.Max(0, Math.Min(3, type));
            }
            var surfaceType = (RadiationSurfaceType)type;
            // A temperature series takes precedence over the Simulated flag, which only chooses
            // between Simulated and Ambient when no series is given.
            SimulationType simType = fixedTemp != null ? SimulationType.Fixed
                                   : simulated ? SimulationType.Simulated : SimulationType.Ambient;

            Mesh combined = new Mesh();
            var polygons = new List<RadPolygon>();
            foreach (var brep in breps)
            {
                // Null Breps are skipped silently, so only a list that yields no faces at all
                // produces the error below.
                if (brep == null) continue;
                Mesh sub = RadIngest.BrepToMesh(brep, patch);
                combined.Append(sub);
                // Polygons from each Brep are appended in input order, the same order in which
                // their sub-meshes join the combined mesh; the label is the enum name, such as
                // "Tree".
                polygons.AddRange(RadIngest.MeshToPolygons(sub, surfaceType, $"{surfaceType}", simType, 0.5));
            }
            if (polygons.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No mesh faces produced from the input geometry.");
                return;
            }

            // Apply the connected material's reflectance to every polygon, if given.
            if (rad?.Reflectance is double rho)
                foreach (var poly in polygons) poly.refl = rho;

            // Fixed temperature: tag every polygon and attach the annual series.
            if (fixedTemp != null)
                foreach (var p in polygons)
                {
                    // Every polygon receives a reference to the same array, so the annual series
                    // is shared rather than held once per polygon.
                    p.SimulationType = SimulationType.Fixed;
                    p.TemperatureOverride = fixedTemp;
                }

            // Attach the connected material to the tagged surface.
            var mrtSurf = new MrtSurface(polygons, combined, surfaceType) { Material = rad };

            da.SetData(0, new GH_ObjectWrapper(mrtSurf));
            da.SetData(1, combined);
        }

        /// <summary>Builds an 8,760-hour annual series. A series of at least 8,760 values is trimmed;
        /// otherwise the first value is held constant all year.</summary>
        private static float[] BuildAnnualSeries(IReadOnlyList<double> values)
        {
            var series = new float[HoursPerYear];
            // The caller passes only non-empty lists, which keeps values[0] below valid. A list of
            // 100 values falls to the else branch and repeats only its first value 8760 times, and
            // each double is narrowed to float.
            if (values.Count >= HoursPerYear)
            {
                for (int t = 0; t < HoursPerYear; t++) series[t] = (float)values[t];
            }
            else
            {
                float fillValue = (float)values[0];   // first value held all year
                for (int t = 0; t < HoursPerYear; t++) series[t] = fillValue;
            }
            return series;
        }
    }
}
