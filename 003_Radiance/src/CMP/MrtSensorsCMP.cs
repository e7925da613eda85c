/*
 * Turns a sensor mesh or a list of points into RadProbe sensor probes through RadIngest and
 * outputs them wrapped in GH_ObjectWrapper, alongside plain Rhino points for preview. The mesh
 * takes precedence: when it has faces, the point and normal inputs are ignored. Otherwise the
 * points are used, all sharing one normal. With neither input, the component reports an error and
 * sets no outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using MetaFOAM;
using Radiance.Engines;

namespace Radiance.CMP
{
    /// <summary>
    /// Creates comfort sensor probes from a mesh (one probe per face center) or a
    /// set of points. Output connects to the MRT component.
    /// </summary>
    public class MrtSensorsCMP : GH_Component
    {
        public MrtSensorsCMP() : base("MRT Sensors", "Sensors",
            "Create comfort sensor probes from a mesh (face centers) or points.",
            "Eddy3D", "07 | MRT") { }
        public override Guid ComponentGuid => new Guid("C7B2A3D1-4E5F-4061-AB22-2D3E4F5A6B71");
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon
        {
            get
            {
                var bytes = Properties.Resources.Eddy_SensorFromMesh;
                if (bytes == null) return null;
                return new Bitmap(new MemoryStream(bytes));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Sensor mesh; one probe per face center.", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager.AddPointParameter("Points", "P", "Explicit sensor points (used if no mesh).", GH_ParamAccess.list);
            pManager[1].Optional = true;
            // The normal matters only for point input, where every probe gets this same vector;
            // mesh probes get theirs from MeshToProbes.
            pManager.AddVectorParameter("Normal", "N", "Sensor normal for point input (default world Z).", GH_ParamAccess.item, Vector3d.ZAxis);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Sensors", "S", "Sensor probes for the MRT component.", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "P", "Sensor positions (preview).", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // The mesh starts as an empty Mesh, so an unwired input still reaches the Faces.Count
            // test below.
            var mesh = new Mesh();
            da.GetData(0, ref mesh);
            var pts = new List<Point3d>();
            da.GetDataList(1, pts);
            var normal = Vector3d.ZAxis;
            da.GetData(2, ref normal);

            List<RadProbe> probes;
            // A mesh with zero faces falls through to the point branch, so an empty mesh never
            // yields an empty probe list here.
            if (mesh != null && mesh.Faces.Count > 0)
                probes = RadIngest.MeshToProbes(mesh);
            else if (pts.Count > 0)
                probes = RadIngest.PointsToProbes(pts, normal);
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide a sensor mesh or sensor points.");
                return;
            }

            var outWrapped = new List<GH_ObjectWrapper>(probes.Count);
            var outPts = new List<Point3d>(probes.Count);
            foreach (var p in probes)
            {
                outWrapped.Add(new GH_ObjectWrapper(p));
                // Positions are copied in probe order, so index i of both outputs refers to the
                // same probe.
                outPts.Add(new Point3d(p.Point.X, p.Point.Y, p.Point.Z));
            }
            da.SetDataList(0, outWrapped);
            da.SetDataList(1, outPts);
        }
    }
}
