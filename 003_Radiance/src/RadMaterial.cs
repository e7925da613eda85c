/*
 * Holds optional surface material properties, which can be set only at initialization; a null
 * property means unset. Within this code, WriteSceneFiles reads only RadianceMaterial and
 * Reflectance.
 */
namespace Radiance
{
    public sealed class RadMaterial
    {
        /// <summary>
        /// When set, this replaces the per-type default reflectance and gives the surface its own
        /// material.
        /// </summary>
        public double? Reflectance { get; init; }
        public double? Emissivity { get; init; }
        public string RadianceMaterial { get; init; }
        public double? Thickness { get; init; }
        public double? Conductivity { get; init; }
        public double? Density { get; init; }
        public double? SpecificHeat { get; init; }
        public double? ThermalAbsorptance { get; init; }
        public double? SolarAbsorptance { get; init; }
        public double? VisibleAbsorptance { get; init; }
        public double? HeightOfPlants { get; init; }
        public double? LeafAreaIndex { get; init; }
        public double? LeafReflectivity { get; init; }
        public double? LeafEmissivity { get; init; }
        public double? MinStomatalResistance { get; init; }
    }

}
