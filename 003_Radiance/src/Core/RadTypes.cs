using System.Collections.Generic;
using MetaFOAM;

namespace Radiance
{
    /// <summary>What a radiation surface is; the first four are the MRT Surface types 0-3.</summary>
    public enum RadiationSurfaceType
    {
        Building = 0,
        Ground = 1,
        Vegetation = 2,
        Tree = 3,
        SKY,
        Sensor,
    }

    /// <summary>Where a surface's temperature comes from in the longwave balance.</summary>
    public enum SimulationType
    {
        /// <summary>The EnergyPlus surface temperature (dry bulb when there is none).</summary>
        Simulated,
        /// <summary>The dry-bulb air temperature.</summary>
        Ambient,
        /// <summary>The polygon's <see cref="RadPolygon.TemperatureOverride"/>.</summary>
        Fixed,
        /// <summary>The sky: the sky temperature.</summary>
        Irradiance,
    }

    /// <summary>Line-of-sight queries against the scene's obstacle geometry.</summary>
    public interface IOcclusionTester
    {
        /// <summary>True when anything lies on the segment a→b, its end points included.</summary>
        bool Occluded(Vec3 a, Vec3 b);
        /// <summary>True when the ray from <paramref name="origin"/> along <paramref name="direction"/> hits anything.</summary>
        bool HitsAlongRay(Vec3 origin, Vec3 direction);
    }

    /// <summary>One planar patch of a radiating surface (or of the sky dome).</summary>
    public class RadPolygon
    {
        public Vec3 Centroid { get; set; }
        public Vec3 Normal { get; set; }
        public Vec3[] Vertices { get; set; }
        public double Area { get; set; }
        public string Name { get; set; }
        public RadiationSurfaceType Type { get; set; }
        /// <summary>Shortwave reflectance 0-1.</summary>
        public double refl { get; set; }
        public SimulationType SimulationType { get; set; }
        /// <summary>8760 hourly surface temperatures (°C) of a Fixed surface.</summary>
        public float[] TemperatureOverride { get; set; }
        /// <summary>8760 hourly outside-face temperatures (°C) from EnergyPlus, when mapped.</summary>
        public float[] SimulatedTemperature { get; set; }
        /// <summary>The polygon's view factors summed over all probes (set by the view-factor solver).</summary>
        public double ViewFactorSum { get; set; }
    }

    /// <summary>A comfort sensor and the per-hour results solved for it.</summary>
    public class RadProbe
    {
        public Vec3 Point { get; set; }
        public Vec3 Normal { get; set; }
        public double Area { get; set; }
        /// <summary>8760 hourly mean radiant temperatures (°C).</summary>
        public float[] Mrt { get; set; }
        /// <summary>View factor (sphere) to each polygon of the solver's list; 0 where blocked.</summary>
        public double[] ViewFactors { get; set; }
        /// <summary>The view factors summed by surface type.</summary>
        public Dictionary<RadiationSurfaceType, double> ViewFactorsByType { get; set; }
        /// <summary>8760 hourly shortwave flux densities (W/m²) reaching the body, before absorption.</summary>
        public float[] Shortwave { get; set; }
        /// <summary>8760 hourly radiant temperatures (°C) of the longwave surroundings alone.</summary>
        public float[] LongwaveMrt { get; set; }
    }

    /// <summary>Options of an MRT run.</summary>
    public class MrtSettings
    {
        public bool ComputeReflectionsAndDiffuseRadiation { get; set; }
        public bool ComputeSurfaceTemperatureEnergyPlus { get; set; }
        public double WindScalingFactor { get; set; } = 1.0;
        /// <summary>Faces below this area (m²) are left out of the thermal model.</summary>
        public double SmallFaceCutoff { get; set; } = 0.1;
        public bool UseDockerEngines { get; set; }
        /// <summary>
        /// The thermal model keeps the surfaces that together make up this share (%) of the probes'
        /// summed view factors, largest first.
        /// </summary>
        public double CumulativeViewFactorCutoffPercentile { get; set; } = 95.0;
    }
}
