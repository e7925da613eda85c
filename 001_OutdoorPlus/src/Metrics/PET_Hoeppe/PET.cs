/*
 * Defines the data shapes for a PET calculation: enums for sex, body position and climate
 * category, and positional records for the person, the environment, the clothing insulation and
 * the result. No computation happens here. The result record pairs the PET value and two text
 * labels with a dictionary of named numeric details.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace OutdoorPlus.Metrics.PET_Hoeppe
{
    // ── Enums ──────────────────────────────────────────────────────────────────

    public enum Sex
    {
        /// <summary>
        /// The members take the implicit values 0 to 3 in this order, so inserting or reordering
        /// them changes what any cast or stored integer maps to.
        /// </summary>
        Male,
        Female,
        Neuter,
        Average
    }

    public enum BodyPosition
    {
        /// <summary>
        /// Standing is 0, Sitting 1 and Crouching 2, which is also the default order.
        /// </summary>
        Standing,
        Sitting,
        Crouching
    }

    /// <summary>
    /// The eighteen members are numbered 0 to 17 in declaration order, with Temperate at 16 and
    /// Humid at 17.
    /// </summary>
    public enum Climate
    {
        SnowIceTundra,
        CloudyWinterHighHumidity,
        SunnyWinterLowHumidity,
        ColdSpringsAutumn,
        TemperateSpringAutumn,
        SunnyCloudySwissWinter,
        EasternMediterraneanClimate,
        WindyCloudyHighHumidity,
        SunnyCloudyWetwayNetherlands,
        WarmHomeSwitzerlandSummer,
        HotSummerSwitzerland,
        TropicalTrade,
        TropicalEquatorial,
        IndoorPersonsSead,
        IndoorPeopleInMulti,
        NudePersonsSitting,
        Temperate,
        Humid
    }

    // ── Records ────────────────────────────────────────────────────────────────

    /// <summary>
    /// A person whose personal attributes affect the PET computation.
    /// </summary>
    public record Person(
        int Age,
        Sex Sex,
        double HeightM,
        double WeightKg,
        BodyPosition Position,
        double MetabolicRateW);

    /// <summary>
    /// Immutable snapshot of the thermal environment.
    /// </summary>
    public record Environment(
        double AirTemperatureC,
        double MeanRadiantTemperatureC,
        double RelativeHumidityPercent,
        double WindSpeedMs,
        double Pressure,
        Climate Climate);

    /// <summary>
    /// Immutable record for clothing insulation properties.
    /// </summary>
    public record Clothing(double InsulationClo);

    /// <summary>
    /// Output record from PET computation.
    /// </summary>
    public record PETResult(
        double PET,
        string ThermalStress,
        string ComfortLevel,
        Dictionary<string, double> Details);
}
