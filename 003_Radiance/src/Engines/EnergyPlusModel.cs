using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MetaFOAM;
using Newtonsoft.Json.Linq;
using Radiance.Core;

namespace Radiance
{
    /// <summary>An epJSON model of the surfaces whose temperatures EnergyPlus solves.</summary>
    public class EpJsonBuildResult
    {
        public JObject Model { get; set; }
        public int SurfaceCount { get; set; }
    }

    /// <summary>
    /// Builds the EnergyPlus model: each chosen polygon becomes an outdoor heat-transfer surface
    /// named SRF_&lt;its index in the list&gt;, with a one-layer construction for its surface type
    /// whose solar absorptance is 1 − its reflectance; the shading polygons become building shades.
    /// The model reports the surfaces' outside face temperatures hourly over a year.
    /// </summary>
    public static class EpJsonBuilder
    {
        public const string SurfacePrefix = "SRF_";

        /// <summary>Thickness (m), conductivity (W/m·K), density (kg/m³) and specific heat (J/kg·K) by type.</summary>
        private static double[] Layer(RadiationSurfaceType t) => t switch
        {
            RadiationSurfaceType.Building => new[] { 0.2, 1.95, 2240.0, 900.0 },   // heavy concrete
            RadiationSurfaceType.Ground => new[] { 0.3, 1.0, 1800.0, 1000.0 },     // moist soil
            _ => new[] { 0.02, 0.6, 1000.0, 4180.0 },                               // water-rich foliage
        };

        /// <summary>
        /// Takes the Simulated polygons of at least <paramref name="smallFaceCutoff"/> m² that the
        /// probes see, largest summed view factor first, until they make up
        /// <paramref name="fraction"/> of the total.
        /// </summary>
        public static EpJsonBuildResult Build(IReadOnlyList<RadPolygon> polys, double fraction, double smallFaceCutoff, List<Vec3[]> shading)
        {
            var candidates = Enumerable.Range(0, polys.Count)
                .Where(i => polys[i].SimulationType == SimulationType.Simulated && polys[i].Type != RadiationSurfaceType.SKY
                            && polys[i].Area >= smallFaceCutoff && polys[i].ViewFactorSum > 0)
                .OrderByDescending(i => polys[i].ViewFactorSum).ToList();
            double total = candidates.Sum(i => polys[i].ViewFactorSum), acc = 0;
            var chosen = new List<int>();
            foreach (int i in candidates)
            {
                if (acc >= fraction * total) break;
                chosen.Add(i);
                acc += polys[i].ViewFactorSum;
            }

            var materials = new JObject();
            var constructions = new JObject();
            var surfaces = new JObject();
            foreach (int i in chosen)
            {
                var p = polys[i];
                string key = $"{p.Type}_{p.refl.ToString("0.###", CultureInfo.InvariantCulture)}".ToUpperInvariant();
                if (!materials.ContainsKey("MAT_" + key))
                {
                    double[] l = Layer(p.Type);
                    double absorb = Math.Max(0, Math.Min(1, 1 - p.refl));
                    materials["MAT_" + key] = new JObject
                    {
                        ["roughness"] = "MediumRough", ["thickness"] = l[0], ["conductivity"] = l[1],
                        ["density"] = l[2], ["specific_heat"] = l[3], ["thermal_absorptance"] = 0.9,
                        ["solar_absorptance"] = absorb, ["visible_absorptance"] = absorb,
                    };
                    constructions["CON_" + key] = new JObject { ["outside_layer"] = "MAT_" + key };
                }
                surfaces[SurfacePrefix + i] = new JObject
                {
                    ["surface_type"] = p.Normal.Z > 0.7 ? "Roof" : p.Normal.Z < -0.7 ? "Floor" : "Wall",
                    ["construction_name"] = "CON_" + key,
                    ["zone_name"] = "EddyZone",
                    ["outside_boundary_condition"] = "Outdoors",
                    ["sun_exposure"] = "SunExposed",
                    ["wind_exposure"] = "WindExposed",
                    ["view_factor_to_ground"] = "Autocalculate",
                    ["number_of_vertices"] = p.Vertices.Length,
                    ["vertices"] = Vertices(p.Vertices),
                };
            }

            var model = new JObject
            {
                ["Version"] = new JObject { ["Version 1"] = new JObject { ["version_identifier"] = "9.4" } },
                ["SimulationControl"] = new JObject
                {
                    ["SimulationControl 1"] = new JObject
                    {
                        ["do_zone_sizing_calculation"] = "No", ["do_system_sizing_calculation"] = "No",
                        ["do_plant_sizing_calculation"] = "No", ["run_simulation_for_sizing_periods"] = "No",
                        ["run_simulation_for_weather_file_run_periods"] = "Yes",
                    }
                },
                ["Building"] = new JObject
                {
                    ["EddyBuilding"] = new JObject
                    {
                        ["north_axis"] = 0, ["terrain"] = "City", ["solar_distribution"] = "FullExterior",
                        ["maximum_number_of_warmup_days"] = 25, ["minimum_number_of_warmup_days"] = 6,
                    }
                },
                ["Timestep"] = new JObject { ["Timestep 1"] = new JObject { ["number_of_timesteps_per_hour"] = 6 } },
                ["RunPeriod"] = new JObject
                {
                    ["Annual"] = new JObject
                    {
                        ["begin_month"] = 1, ["begin_day_of_month"] = 1, ["end_month"] = 12, ["end_day_of_month"] = 31,
                    }
                },
                ["GlobalGeometryRules"] = new JObject
                {
                    ["GlobalGeometryRules 1"] = new JObject
                    {
                        ["starting_vertex_position"] = "UpperLeftCorner", ["vertex_entry_direction"] = "Counterclockwise",
                        ["coordinate_system"] = "World",
                    }
                },
                ["Zone"] = new JObject { ["EddyZone"] = new JObject() },
                ["Material"] = materials,
                ["Construction"] = constructions,
                ["BuildingSurface:Detailed"] = surfaces,
                ["Output:Variable"] = new JObject
                {
                    ["Output:Variable 1"] = new JObject
                    {
                        ["key_value"] = "*", ["variable_name"] = "Surface Outside Face Temperature",
                        ["reporting_frequency"] = "Hourly",
                    }
                },
            };
            if (shading != null && shading.Count > 0)
            {
                var shades = new JObject();
                for (int i = 0; i < shading.Count; i++)
                    shades["SHD_" + i] = new JObject { ["number_of_vertices"] = shading[i].Length, ["vertices"] = Vertices(shading[i]) };
                model["Shading:Building:Detailed"] = shades;
            }
            return new EpJsonBuildResult { Model = model, SurfaceCount = chosen.Count };
        }

        /// <summary>Writes dir/&lt;name&gt;.epJSON and returns its path.</summary>
        public static string WriteEpJsonFile(EpJsonBuildResult result, string dir, string name)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name + ".epJSON");
            File.WriteAllText(path, result.Model.ToString());
            return path;
        }

        private static JArray Vertices(Vec3[] v) => new JArray(v.Select(p => new JObject
        {
            ["vertex_x_coordinate"] = Math.Round(p.X, 4),
            ["vertex_y_coordinate"] = Math.Round(p.Y, 4),
            ["vertex_z_coordinate"] = Math.Round(p.Z, 4),
        }));
    }

    /// <summary>One reported variable of an EnergyPlus .eso file: its key (e.g. a surface), name, unit and values.</summary>
    public class EsoVariable
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public List<double> Values { get; } = new List<double>();
    }

    /// <summary>Reads the keyed variables of an EnergyPlus .eso output file.</summary>
    public static class EsoReader
    {
        /// <summary>
        /// The data dictionary lines "id,1,key,Name [unit] !freq" name the variables; the data lines
        /// "id,value" that follow give their values in order. Null when the file does not exist.
        /// </summary>
        public static List<EsoVariable> LoadEsoFile(string path)
        {
            if (path == null || !File.Exists(path)) return null;
            var byId = new Dictionary<string, EsoVariable>();
            var list = new List<EsoVariable>();
            bool data = false;
            foreach (string line in File.ReadLines(path))
            {
                if (line.StartsWith("End of Data Dictionary")) { data = true; continue; }
                if (line.StartsWith("End of Data")) break;
                string[] f = line.Split(',');
                if (!data)
                {
                    if (f.Length < 4 || f[1].Trim() != "1") continue;
                    string desc = f[3].Split('!')[0];
                    int b = desc.IndexOf('[');
                    var v = new EsoVariable
                    {
                        Key = f[2].Trim(),
                        Name = (b < 0 ? desc : desc.Substring(0, b)).Trim(),
                        Unit = b < 0 ? "" : desc.Substring(b + 1).TrimEnd(' ', ']'),
                    };
                    byId[f[0].Trim()] = v;
                    list.Add(v);
                }
                else if (f.Length == 2 && byId.TryGetValue(f[0].Trim(), out var v))
                    v.Values.Add(double.Parse(f[1], CultureInfo.InvariantCulture));
            }
            return list;
        }
    }

    /// <summary>Puts EnergyPlus surface results back onto the polygons they were built from.</summary>
    public static class EsoResultMapper
    {
        /// <summary>
        /// Each hourly series of <paramref name="variable"/> keyed SRF_&lt;i&gt; becomes polygon i's
        /// <see cref="RadPolygon.SimulatedTemperature"/>; returns how many polygons got one.
        /// </summary>
        public static int Map(IReadOnlyList<RadPolygon> polys, List<EsoVariable> results, string variable)
        {
            int mapped = 0;
            foreach (var r in results)
            {
                if (!string.Equals(r.Name, variable, StringComparison.OrdinalIgnoreCase)
                    || !r.Key.StartsWith(EpJsonBuilder.SurfacePrefix, StringComparison.OrdinalIgnoreCase)
                    || !int.TryParse(r.Key.Substring(EpJsonBuilder.SurfacePrefix.Length), out int i)
                    || i < 0 || i >= polys.Count || r.Values.Count < SolarGeometry.HoursPerYear)
                    continue;
                polys[i].SimulatedTemperature = r.Values.Take(SolarGeometry.HoursPerYear).Select(x => (float)x).ToArray();
                mapped++;
            }
            return mapped;
        }
    }
}
