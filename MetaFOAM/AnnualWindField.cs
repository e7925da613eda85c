namespace MetaFOAM
{
    /// <summary>Hourly wind speeds (m/s, pedestrian height) per probe: Speeds[probe][hour]; a probe's row may be null.</summary>
    public class AnnualWindField
    {
        public AnnualWindField(double[][] speeds)
        {
            Speeds = speeds;
        }

        public double[][] Speeds { get; }

        public int ProbeCount => Speeds?.Length ?? 0;
    }
}
