using Rhino.Geometry;

namespace MetaFOAM
{
    /// <summary>
    /// A passive-scalar source for an indoor case: the field it feeds (for example <c>CO2</c> or
    /// <c>viral</c>), the axis-aligned box it is injected in and its injection rate.
    /// </summary>
    public class IndoorScalarSource
    {
        public IndoorScalarSource(BoundingBox bounds, string field, double rate)
        {
            Bounds = bounds;
            Field = field;
            Rate = rate;
        }

        public BoundingBox Bounds { get; }
        public string Field { get; }
        public double Rate { get; }
    }

    public static class IndoorSourceUtil
    {
        /// <summary>The world-axis extents of a (possibly rotated) box.</summary>
        public static BoundingBox ToAabb(Box box) => box.BoundingBox;
    }
}
