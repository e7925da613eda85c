namespace OutdoorPlus.Metrics.PET_Hoeppe
{
    public static class PetConstants
    {
        // Physical constants
        public const double StefanBoltzmann = 5.67e-8; // W/(m^2*K^4)
        /// <summary>
        /// Latent heat of vaporization for sweat, taken near skin temperature rather than the
        /// 2.26e6 boiling value.
        /// </summary>
        public const double WaterEvaporationEnergy = 2.42e6; // J/kg (approx at 35C)
        public const double SpecificHeatOfAir = 1010; // J/(kg*K)
        public const double BloodSpecificHeat = 3640; // J/(kg*K)
        /// <summary>
        /// Skin and clothing emissivities differ, so radiative exchange uses the surface actually
        /// exposed.
        /// </summary>
        public const double SkinEmissivity = 0.99;
        public const double ClothingEmissivity = 0.95;
        // Reference atmospheric pressure (hPa)
        public const double StandardPressureHPa = 1013.25;
    }
}
