// Stand-in for RhinoCommon's Rhino.Geometry.RTree: boxes with ids, searched by overlap (a plain
// list, which gives the same answers as a tree).
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public class RTreeEventArgs : EventArgs
    {
        public RTreeEventArgs(int id) { Id = id; }
        public int Id { get; }
        public bool Cancel { get; set; }
    }

    public class RTree : IDisposable
    {
        readonly List<(BoundingBox box, int id)> _items = new List<(BoundingBox, int)>();
        public int Count => _items.Count;
        public bool Insert(BoundingBox box, int elementId) { _items.Add((box, elementId)); return true; }
        public bool Insert(Point3d point, int elementId) => Insert(new BoundingBox(point, point), elementId);

        /// <summary>Calls back for every box that overlaps the search box (touching counts); false when none did.</summary>
        public bool Search(BoundingBox box, EventHandler<RTreeEventArgs> callback)
        {
            bool any = false;
            foreach (var (b, id) in _items.ToArray())
            {
                if (!BoundingBox.Intersection(box, b).IsValid) continue;
                any = true; var e = new RTreeEventArgs(id); callback(this, e);
                if (e.Cancel) break;
            }
            return any;
        }

        public void Dispose() { }
    }
}
