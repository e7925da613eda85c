/*
 * Splits a Weather object, or an EPW path that WeatherInput can resolve, into hourly list outputs,
 * one for each field the user ticks in a dropdown. A static table pairs each field's port metadata
 * with a selector that pulls its series from Weather, and both output registration and Solve look
 * fields up in that table by output name. Ticking or unticking schedules SyncOutputs on the
 * document instead of running it inside the event; SyncOutputs removes outputs no longer wanted
 * and inserts new ones so the ports follow table order. Ports are otherwise fixed, because the
 * variable-parameter hooks refuse all user insertion and removal.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GUI;
using MetaFOAM;
using Rhino.Geometry;
using OutdoorPlus.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace OutdoorPlus
{
    public class DeWeatherCMP : GH_BeautifulComponent, IGH_VariableParameterComponent
    {
        // All 17 hourly fields Weather exposes.
        private sealed class Field
        {
            /// <summary>
            /// Serves as both the output parameter name and the dropdown option key, which is how
            /// Solve and SyncOutputs match ports back to rows.
            /// </summary>
            public string Name;
            public string Nick;
            public string Desc;
            /// <summary>
            /// Only Wind Direction sets this; it makes CreateParam build an integer port instead of
            /// a number port.
            /// </summary>
            public bool IsInteger;
            /// <summary>
            /// Selector returning the field's hourly series from a resolved Weather; Solve passes
            /// the result straight to SetDataList.
            /// </summary>
            public Func<Weather, IEnumerable> Values;
            /// <summary>
            /// Builds the port that SyncOutputs inserts, with list access to match the outputs
            /// RegisterOutputParams creates.
            /// </summary>
            public IGH_Param CreateParam()
            {
                if (IsInteger)
                {
                    var p = new Param_Integer();
                    p.Name = Name; p.NickName = Nick; p.Description = Desc;
                    p.Access = GH_ParamAccess.list;
                    return p;
                }
                var n = new Param_Number();
                n.Name = Name; n.NickName = Nick; n.Description = Desc;
                n.Access = GH_ParamAccess.list;
                return n;
            }
        }

        /// <summary>
        /// Row order here sets both the option order in the dropdown and the order in which ports
        /// appear on the component.
        /// </summary>
        private static readonly Field[] Fields = new[]
        {
            new Field { Name = "Dry Bulb Temperature",          Nick="DBT",  Desc="Hourly dry-bulb temperature (deg C).",          Values = w => w.DryBulbTemp },
            new Field { Name = "Dew Point Temperature",         Nick="DPT",  Desc="Hourly dew point temperature (deg C).",         Values = w => w.DewPointTemp },
            new Field { Name = "Relative Humidity",             Nick="RH",   Desc="Hourly relative humidity (%).",                 Values = w => w.RelativeHumidity },
            new Field { Name = "Absolute Humidity",             Nick="AbsH", Desc="Hourly absolute humidity.",                     Values = w => w.AbsoluteHumidity },
            new Field { Name = "Pressure",                      Nick="P",    Desc="Hourly atmospheric pressure.",                  Values = w => w.Pressure },
            new Field { Name = "Wind Speed",                    Nick="WS",   Desc="Hourly wind speed (m/s).",                      Values = w => w.WindSpeed },
            new Field { Name = "Wind Direction",                Nick="WD",   Desc="Hourly wind direction (deg).", IsInteger=true,   Values = w => w.WindDirection },
            new Field { Name = "Direct Normal Radiation",       Nick="DNR",  Desc="Hourly direct normal radiation.",               Values = w => w.DirectNormalRadiation },
            new Field { Name = "Diffuse Horizontal Radiation",  Nick="DHR",  Desc="Hourly diffuse horizontal radiation.",          Values = w => w.DiffuseHorizontalRadiation },
            new Field { Name = "Horizontal Radiation",          Nick="HR",   Desc="Hourly horizontal radiation.",                  Values = w => w.HorRadiation },
            new Field { Name = "Normal Radiation",              Nick="NR",   Desc="Hourly normal radiation.",                      Values = w => w.NormalRadiation },
            new Field { Name = "Sky Radiation",                 Nick="SR",   Desc="Hourly sky radiation.",                         Values = w => w.SkyRadiation },
            new Field { Name = "Global Horizontal Radiation",   Nick="GHR",  Desc="Hourly global horizontal radiation.",           Values = w => w.GHorRadiation },
            new Field { Name = "Total Sky Cover",               Nick="TSC",  Desc="Hourly total sky cover.",                       Values = w => w.TotalSkyCover },
            new Field { Name = "Opaque Sky Cover",              Nick="OSC",  Desc="Hourly opaque sky cover.",                      Values = w => w.OpaqSkyCover },
            new Field { Name = "Solar Elevation",               Nick="SE",   Desc="Hourly solar elevation (deg).",                 Values = w => w.SolarElevation },
            new Field { Name = "Solar Azimuth",                 Nick="SA",   Desc="Hourly solar azimuth (deg).",                   Values = w => w.SolarAzi },
        };

        // Sensible default display, weather-station style.
        private static readonly string[] DefaultFields = new[]
        {
            "Dry Bulb Temperature", "Relative Humidity", "Wind Speed", "Wind Direction",
        };

        public DeWeatherCMP()
          : base("Deconstruct Weather", "DeWeather",
              "Deconstruct a Weather object into hourly time series values.\nOutdoorPlus",
              "Eddy3D", "13 | Outdoor+ · Simulation")
        {
        }

        protected override Bitmap Icon => IconHelper.FromResource(Resources.deconstructweather);

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override Guid ComponentGuid => new Guid("B576D446-6BF0-4D67-B800-56808DC2D01E");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Weather", "Weather",
                "Weather object, or an EPW file path (e.g. from Download Weather), to deconstruct.",
                GH_ParamAccess.item);

            var dropdown = new GH_DropdownParam(
                Fields.Select(f => f.Name),
                "Fields", "F",
                "Pick which weather fields to output. Tick to add an output, untick to remove. All 17 are available.",
                this,
                null, null, null, false,
                delegate
                {
                    // Defer to the next tick: re-registering output parameters mid-event
                    // destabilizes the canvas and double-registers ports on close.
                    OnPingDocument()?.ScheduleSolution(5, delegate { SyncOutputs(); });
                },
                null, true, true, GH_ParamAccess.item, false, true, false);
            // Ticking the defaults keeps the dropdown consistent with the four outputs
            // RegisterOutputParams creates, so the first SyncOutputs finds nothing to change.
            foreach (var f in DefaultFields) dropdown.Options[f] = true;
            pManager.AddParameter(dropdown);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Filtering Fields instead of walking DefaultFields keeps the initial ports in table
            // order, the same order SyncOutputs produces.
            foreach (var f in Fields.Where(f => DefaultFields.Contains(f.Name)))
            {
                if (f.IsInteger)
                {
                    pManager.AddIntegerParameter(f.Name, f.Nick, f.Desc, GH_ParamAccess.list);
                }
                else
                {
                    pManager.AddNumberParameter(f.Name, f.Nick, f.Desc, GH_ParamAccess.list);
                }
            }
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            object raw = null;
            // An empty input leaves every output without data and raises no message.
            if (!DA.GetData(0, ref raw) || raw == null)
            {
                return;
            }

            // TryResolve accepts the Weather itself or a path; its error text becomes a warning
            // and no outputs are set.
            if (!WeatherInput.TryResolve(raw, out Weather weather, out var err))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, err);
                return;
            }

            // Outputs are index-driven over the matching dropdown entries.
            for (var index = 0; index < Params.Output.Count; index++)
            {
                // Ports are matched to table rows by name, so position index is written whatever
                // subset of fields is currently shown.
                var field = Array.Find(Fields, f => f.Name == Params.Output[index].Name);
                // An output whose name is not in the table is left empty instead of failing the
                // solve.
                if (field == null)
                {
                    continue;
                }

                DA.SetDataList(index, field.Values(weather));
            }
        }

        // Re-register the output parameters to follow the Fields dropdown.
        private void SyncOutputs()
        {
            // Does nothing before the dropdown input exists or when another parameter type sits in
            // slot 1.
            if (Params.Input.Count < 2 || Params.Input[1] is not GH_DropdownParam dropdown)
            {
                return;
            }

            // Only options explicitly set to true count; missing or false entries drop the field.
            var included = Fields
                .Where(f => dropdown.Options.TryGetValue(f.Name, out var cond)
                            && cond == true)
                .ToList();
            var target = included.Select(f => f.Name).ToList();
            // Comparing names in order makes a repeated callback a no-op, so no needless
            // re-registration or expire follows.
            if (Params.Output.Select(p => p.Name).SequenceEqual(target))
            {
                return;
            }

            // Removing from the end keeps the indexes of outputs not yet visited valid.
            for (var i = Params.Output.Count - 1; i >= 0; i--)
            {
                if (!target.Contains(Params.Output[i].Name))
                {
                    Params.UnregisterOutputParameter(Params.Output[i]);
                }
            }

            // Surviving outputs are already in table order, so a new port is inserted wherever the
            // expected name differs. Example: ports DBT, RH, WS, WD with WS unticked and DPT
            // ticked give target DBT, DPT, RH, WD; removal leaves DBT, RH, WD, then i = 1 finds RH
            // instead of DPT and inserts DPT there, leaving the kept ports untouched.
            for (var i = 0; i < included.Count; i++)
            {
                if (i >= Params.Output.Count || Params.Output[i].Name != included[i].Name)
                {
                    Params.RegisterOutputParam(included[i].CreateParam(), i);
                }
            }

            // Tells Grasshopper the layout changed, then recomputes so any new ports receive data.
            Params.OnParametersChanged();
            ExpireSolution(true);
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // RegisterOutputParams only builds the defaults, so this realigns the ports with the
            // dropdown's ticks when the component joins a document.
            SyncOutputs();
        }

        #region IGH_VariableParameterComponent (fixed ports)

        /// <summary>
        /// Every hook here refuses, so outputs change only through SyncOutputs.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) => null;
        public bool DestroyParameter(GH_ParameterSide side, int index) => false;
        public void VariableParameterMaintenance() { }

        #endregion
    }
}
