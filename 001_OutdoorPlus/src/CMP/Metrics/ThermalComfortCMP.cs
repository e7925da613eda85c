/*
 * Computes one of three comfort metrics from air temperature and humidity plus metric-specific
 * inputs, and reshapes its input list to match the chosen metric. SolveInstance reads the
 * dropdown; if it differs from _activeMetric, it schedules ApplyDynamicParams and returns with no
 * output, otherwise it dispatches to SolveHeatIndex, SolveUtci or SolvePet, which read fixed input
 * indices 3 to 13. EnsureDynamicParams adds or removes wind and MRT at slots 3–4 and the nine
 * PetInputs at slots 5–13 through EnsureParam, which finds each input by name. The active metric
 * is saved in Write and restored in Read, and AddedToDocument reconciles the inputs again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GUI;
using OutdoorPlus.Metrics.HeatIndex_Noaa;
using OutdoorPlus.Metrics.PET_Hoeppe;
using static GUI.GH_BeautifulComponent;
using IconHelper = OutdoorPlus.IconHelper;
using Radiance;

namespace OutdoorPlus.CMP.Metrics
{
    /// <summary>
    /// Single entry point for thermal comfort: pick a metric (UTCI, PET, or NOAA Heat Index) from
    /// the dropdown and the component adapts to that metric's inputs — Heat Index needs just Ta and
    /// RH, while UTCI/PET also expose wind and MRT (and, for PET, the physiologic/clothing inputs).
    ///
    /// The extra inputs are declared as OPTIONAL and added/removed AFTER the component is placed in
    /// the document: Grasshopper drops a conditionally-registered input when it creates the instance
    /// during paste/undo, so adding them from the constructor or Read() is ignored. The active metric
    /// is persisted and the matching inputs are restored on AddedToDocument/load.
    /// </summary>
    public class ThermalComfortCMP : GH_BeautifulComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// These strings serve both as the dropdown entries and as the switch labels in
        /// SolveInstance, so a renamed metric must stay identical in both places.
        /// </summary>
        private const string MetricUtci = "UTCI";
        private const string MetricPet = "PET";
        private const string MetricHeatIndex = "Heat Index";

        /// <summary>
        /// Names the metric whose inputs are currently registered; it starts as UTCI, the dropdown
        /// default, so a freshly placed component gets wind and MRT from AddedToDocument.
        /// </summary>
        private string _activeMetric = MetricUtci;

        /// <summary>PET-only physiologic/clothing inputs: (name, nickname, description, default).</summary>
        private static readonly (string Name, string Nick, string Desc, object Def)[] PetInputs =
        {
            ("Pressure", "Press", "Air pressure [hPa].", 1013.25),
            ("Age", "Age", "Age [years].", 35),
            ("Sex", "Sex", "Male, Female, or Average.", "Average"),
            ("Height", "Height", "Body height [m].", 1.75),
            ("Weight", "Weight", "Body weight [kg].", 75.0),
            ("Body Position", "Pos", "Standing, Sitting, or Crouching.", "Standing"),
            ("Clothing", "Clo", "Clothing insulation [clo].", 0.9),
            ("Metabolic Rate", "MET", "Metabolic rate [W].", 80.0),
            ("Climate", "Climate", "Temperate or Humid.", "Temperate"),
        };

        public ThermalComfortCMP() : base(
            "Thermal Comfort",
            "Comfort",
            "Compute a thermal comfort metric at a point: UTCI (Ta, RH, wind, MRT), PET (adds the "
            + "personal inputs), or NOAA Heat Index (Ta, RH only). Pick the metric from the dropdown — "
            + "the inputs adapt. Wire hourly lists (e.g. EPW series) to compute annual values.",
            "Eddy3D", "07 | MRT")
        {
        }

        /// <summary>
        /// Grasshopper uses this GUID to find the component type when loading saved documents, so
        /// it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8B4A2F73-6D1E-4C29-9A85-3F70D2E64B11");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => IconHelper.FromResource(Properties.Resources.pet);

        // Static, always-present inputs: the metric dropdown plus the common air temperature and humidity.
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The dropdown occupies input 0, which SolveInstance reads back as a string.
            pManager.AddParameter(new GH_DropdownParam(
                new[] { MetricUtci, MetricPet, MetricHeatIndex },
                "Metric", "Metric", "Comfort metric to compute; the inputs adapt to the choice.",
                this, null, MetricUtci, null, false, null, null, false, false,
                GH_ParamAccess.item, false, true, false));
            // Ta and RH sit at indices 1 and 2 for every metric; their defaults of 20 and 50 match
            // the fallbacks in SolveInstance.
            pManager.AddNumberParameter("Air Temperature", "Ta", "Air temperature [°C].", GH_ParamAccess.item, 20);
            pManager.AddNumberParameter("Relative Humidity", "RH", "Relative humidity [%].", GH_ParamAccess.item, 50);
            // Only the metadata is declared here; the dynamic slots and the displayed parameters are added
            // post-instantiation (AddedToDocument / Read → ApplyDynamicParams) — see the class remark.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Value", "Value", "Metric value [°C].", GH_ParamAccess.item);
            pManager.AddTextParameter("Stress", "Stress", "Thermal stress category.", GH_ParamAccess.item);
            pManager.AddTextParameter("Details", "Details", "Calculation details.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string metric = _activeMetric;
            // If the dropdown yields no data, metric keeps the active value and no reshape is
            // triggered.
            DA.GetData(0, ref metric);

            if (metric != _activeMetric)
            {
                // SolveInstance runs while the document is being solved, so changing the inputs inline
                // would fail. Defer the input reshape to a scheduled solution; the new solution
                // (with the re-wired inputs) runs cleanly afterwards.
                OnPingDocument()?.ScheduleSolution(5, _ => ApplyDynamicParams(metric));
                // This pass leaves every output empty; the scheduled callback updates
                // _activeMetric, and if the layout changed it expires the solution so the next
                // pass computes with the new inputs.
                return;
            }

            // Fallbacks apply only when an optional input gives no data.
            double ta = 20, rh = 50;
            DA.GetData(1, ref ta);
            DA.GetData(2, ref rh);

            // Any exception thrown by a calculator becomes an error message, and the outputs stay
            // unset.
            try
            {
                switch (metric)
                {
                    case MetricHeatIndex:
                        SolveHeatIndex(DA, ta, rh);
                        break;
                    case MetricUtci:
                        SolveUtci(DA, ta, rh);
                        break;
                    case MetricPet:
                        SolvePet(DA, ta, rh);
                        break;
                    // Reached only when the dropdown supplies a string other than the three metric
                    // constants.
                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Unknown metric: {metric}");
                        break;
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{metric} calculation failed: {ex.Message}");
            }
        }

        private void SolveHeatIndex(IGH_DataAccess DA, double ta, double rh)
        {
            // Needs only Ta and RH; inputs 3 and up are not registered for this metric.
            HeatIndexResult result = HeatIndexCalculator.Calculate(ta, rh);
            DA.SetData(0, result.HeatIndexC);
            DA.SetData(1, $"{result.HeatStressLevel} - {result.Guidance}");
            DA.SetData(2, Details(result.Details));

            // Converts to °F to test the range, e.g. 26.7 °C gives 80.06 °F, so the 80 °F limit
            // matches the 26.7 °C in the message; the warning comes after the outputs are set, so
            // values are still returned.
            var tf = ta * 9.0 / 5.0 + 32.0;
            if (tf < 80.0 || rh < 40.0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Heat Index is most representative for hot/humid conditions (Ta >= 26.7 °C, RH >= 40 %).");
        }

        private void SolveUtci(IGH_DataAccess DA, double ta, double rh)
        {
            double wind = 0.5, mrt = 20;
            // Indices 3 and 4 must match the slots EnsureDynamicParams gives Wind Speed and MRT;
            // the fallbacks equal those inputs' persistent defaults.
            DA.GetData(3, ref wind);
            DA.GetData(4, ref mrt);

            double utci = Utci.CalcCorrectBounds(ta, rh, wind, mrt);
            DA.SetData(0, utci);
            DA.SetData(1, Utci.CategoryName(Utci.ThermalStressCategory(utci)));
            DA.SetData(2, $"UTCI from Ta={ta:F1} °C, RH={rh:F0} %, V={wind:F1} m/s, MRT={mrt:F1} °C.");
        }

        private void SolvePet(IGH_DataAccess DA, double ta, double rh)
        {
            double wind = 0.5, mrt = 20;
            DA.GetData(3, ref wind);   // Wind Speed
            DA.GetData(4, ref mrt);    // MRT
            double press = 1013.25, height = 1.75, weight = 75;
            double clo = 0.9, met = 80;
            int age = 35;
            string sex = "Average", pos = "Standing", climate = "Temperate";
            DA.GetData(5, ref press);
            // Age is read as an int because its PetInputs default is an int, so it is registered
            // through EnsureIntegerParam; indices 5 to 13 follow the PetInputs order.
            DA.GetData(6, ref age);
            DA.GetData(7, ref sex);
            DA.GetData(8, ref height);
            DA.GetData(9, ref weight);
            DA.GetData(10, ref pos);
            DA.GetData(11, ref clo);
            DA.GetData(12, ref met);
            DA.GetData(13, ref climate);

            // Parsing ignores case, so "female" is accepted; if any of the three fails, the method
            // returns before building the calculator and the outputs stay empty.
            if (!Enum.TryParse<Sex>(sex, true, out var sx) ||
                !Enum.TryParse<BodyPosition>(pos, true, out var bp) ||
                !Enum.TryParse<Climate>(climate, true, out var cl))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid PET input: Sex = Male/Female/Average, Body Position = Standing/Sitting/Crouching, Climate = Temperate/Humid.");
                return;
            }

            var person = new Person(age, sx, height, weight, bp, met);
            var environment = new OutdoorPlus.Metrics.PET_Hoeppe.Environment(ta, mrt, rh, wind, press, cl);
            var clothing = new Clothing(clo);

            PETResult result = new PETCalculator(person, environment, clothing).Calculate();
            DA.SetData(0, result.PET);
            DA.SetData(1, $"{result.ThermalStress} ({result.ComfortLevel})");
            DA.SetData(2, Details(result.Details));
        }

        /// <summary>
        /// Formats each pair on its own line with two decimals, e.g. ("A", 33.456) becomes "- A:
        /// 33.46".
        /// </summary>
        private static string Details(IEnumerable<KeyValuePair<string, double>> details)
        {
            var sb = new StringBuilder("Calculation Details:\n");
            foreach (var kvp in details) sb.Append($"- {kvp.Key}: {kvp.Value:F2}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Runs on placement and paste; it restores the inputs for the stored metric and re-solves
        /// only if the layout actually changed.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            ApplyDynamicParams(_activeMetric);
        }

        /// <summary>Adds/removes the metric-specific inputs. Post-instantiation only (see class remark).</summary>
        private void ApplyDynamicParams(string metric)
        {
            // Skipping the notification and the expiry when nothing changed avoids an extra
            // recompute, for example right after Read has already built the layout.
            if (EnsureDynamicParams(metric))
            {
                Params.OnParametersChanged();
                ExpireSolution(true);
            }
        }

        /// <summary>Reconciles the inputs, setting <see cref="_activeMetric"/>; returns true if the layout changed.</summary>
        private bool EnsureDynamicParams(string metric)
        {
            bool changed = false;
            // Every metric other than Heat Index, including an unrecognised string, gets wind and
            // MRT.
            bool wantWindMrt = metric != MetricHeatIndex;
            bool wantPet = metric == MetricPet;

            // Wind speed and MRT — required by both UTCI and PET, absent for Heat Index.
            changed |= EnsureNumberParam("Wind Speed", "Wind", "Wind speed at the subject [m/s].", 0.5, wantWindMrt, 3);
            changed |= EnsureNumberParam("MRT", "MRT", "Mean radiant temperature [°C].", 20, wantWindMrt, 4);

            // Each PET input goes to slot 5 + i, e.g. Clothing at i = 6 lands on slot 11, which is
            // the index SolvePet reads for clo.
            for (int i = 0; i < PetInputs.Length; i++)
            {
                var (name, nick, desc, def) = PetInputs[i];
                // The boxed default's runtime type selects the parameter kind: 1013.25 gives a
                // number input, 35 an integer input and "Average" a text input, so Weight's 75.0
                // must stay a double literal or it would become an integer input.
                changed |= def switch
                {
                    double d => EnsureNumberParam(name, nick, desc, d, wantPet, 5 + i),
                    int n => EnsureIntegerParam(name, nick, desc, n, wantPet, 5 + i),
                    string s => EnsureTextParam(name, nick, desc, s, wantPet, 5 + i),
                    _ => false,
                };
            }

            // Set whether or not the layout changed, so the comparison in SolveInstance succeeds
            // on the next pass.
            _activeMetric = metric;
            return changed;
        }

        /// <summary>Adds or removes an optional number input named <paramref name="name"/>; true if changed.</summary>
        private bool EnsureNumberParam(string name, string nick, string desc, double def, bool want, int index)
        {
            // The factory runs only when the input must be added; the persistent data is the value
            // used while the input is unwired.
            return EnsureParam(name, want, index, () =>
            {
                var p = new Param_Number
                {
                    Name = name,
                    NickName = nick,
                    Description = desc,
                    Optional = true,
                };
                p.SetPersistentData(def);
                return p;
            });
        }

        private bool EnsureIntegerParam(string name, string nick, string desc, int def, bool want, int index)
        {
            // Same pattern as EnsureNumberParam, using an integer parameter.
            return EnsureParam(name, want, index, () =>
            {
                var p = new Param_Integer
                {
                    Name = name,
                    NickName = nick,
                    Description = desc,
                    Optional = true,
                };
                p.SetPersistentData(def);
                return p;
            });
        }

        private bool EnsureTextParam(string name, string nick, string desc, string def, bool want, int index)
        {
            // Same pattern as EnsureNumberParam, using a text parameter.
            return EnsureParam(name, want, index, () =>
            {
                var p = new Param_String
                {
                    Name = name,
                    NickName = nick,
                    Description = desc,
                    Optional = true,
                };
                p.SetPersistentData(def);
                return p;
            });
        }

        /// <summary>Registers or unregisters the input parameter named <paramref name="name"/>; true if changed.</summary>
        private bool EnsureParam(string name, bool want, int index, Func<IGH_Param> factory)
        {
            // Inputs are matched by Name rather than position, so the check works wherever the
            // input currently sits.
            var existing = Params.Input.FirstOrDefault(p => p.Name == name);
            if (want && existing == null)
            {
                // The index is clamped to the current count so the insert never goes past the end;
                // e.g. from Heat Index (3 inputs) to UTCI, Wind goes in at min(3, 3) = 3 and MRT
                // at min(4, 4) = 4.
                Params.RegisterInputParam(factory(), Math.Min(index, Params.Input.Count));
                return true;
            }
            if (!want && existing != null)
            {
                // Passing true also disconnects the wires attached to the removed input.
                Params.UnregisterInputParameter(existing, true);
                return true;
            }
            return false;
        }

        #region IGH_VariableParameterComponent (unused; required by the interface)

        /// <summary>
        /// Returning false or null from these members keeps users from adding or removing inputs on
        /// the canvas; only EnsureDynamicParams changes the layout.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) => null;
        public bool DestroyParameter(GH_ParameterSide side, int index) => false;
        public void VariableParameterMaintenance() { }

        #endregion

        #region Persistence

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Stores the metric next to the base data so Read can rebuild the same inputs.
            writer.SetString("ActiveMetric", _activeMetric);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Without the key, the UTCI default is kept.
            if (reader.ItemExists("ActiveMetric"))
                _activeMetric = reader.GetString("ActiveMetric");
            // Builds the inputs before base.Read so they exist when the saved parameter data is
            // read; it does not expire the solution, and AddedToDocument later finds no change to
            // apply.
            EnsureDynamicParams(_activeMetric);
            return base.Read(reader);
        }

        #endregion
    }
}
