/*
 * Computes a Physiological Equivalent Temperature (PET) inside Grasshopper from thirteen inputs,
 * each with a default, covering weather, body, clothing and climate. SolveInstance reads the
 * inputs by index and turns the three text inputs into PET_Hoeppe enums. It then builds a person,
 * an environment and a clothing object and hands them to a PETCalculator. The result's PET value,
 * stress and comfort categories go to the first three outputs, and its details are joined into one
 * text block for the fourth.
 */
using System;
using PET_Hoeppe = OutdoorPlus.Metrics.PET_Hoeppe;
using Grasshopper.Kernel;

namespace OutdoorPlus.CMP.Metrics
{
    public class CalcPETCMP : GH_Component
    {
        /// <summary>
        /// Registers the component's name, nickname, description and ribbon placement under the
        /// "Eddy3D" tab and the "07 | MRT" panel.
        /// </summary>
        public CalcPETCMP()
          : base("CalcPET", "PET",
              "Calculate PET (Physiological Equivalent Temperature) from environmental and personal inputs.",
              "Eddy3D", "07 | MRT")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.pet);

        /// <summary>
        /// Grasshopper uses this GUID to find the component in saved definitions, so changing it
        /// stops existing files from loading their instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("BEB1F621-E44C-4371-A9BD-7BE217B629C4");
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input order sets the indices 0 to 12 that SolveInstance reads, so inserting or
            // reordering a parameter means renumbering every GetData call. Each input has a
            // default, so an unwired input still yields a value.
            pManager.AddNumberParameter("Air Temperature", "Ta", "Air temperature (deg C). Optional; default is 20.", GH_ParamAccess.item, 20);
            pManager.AddNumberParameter("Mean Radiant Temperature", "MRT", "Mean radiant temperature (deg C). Optional; default is 20.", GH_ParamAccess.item, 20);
            pManager.AddNumberParameter("Relative Humidity", "RH", "Relative humidity (%). Optional; default is 50.", GH_ParamAccess.item, 50);
            pManager.AddNumberParameter("Wind Speed", "WS", "Wind speed (m/s). Optional; default is 0.1.", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Pressure", "P", "Atmospheric pressure (hPa). Optional; default is 1013.25.", GH_ParamAccess.item, 1013.25);
            pManager.AddIntegerParameter("Age", "Age", "Age in years. Optional; default is 35.", GH_ParamAccess.item, 35);
            pManager.AddTextParameter("Sex", "Sex", "Sex ('Male', 'Female', or 'Average'). Optional; default is Average.", GH_ParamAccess.item, "Average");
            pManager.AddNumberParameter("Height", "Ht", "Height (m). Optional; default is 1.75.", GH_ParamAccess.item, 1.75);
            pManager.AddNumberParameter("Weight", "Wt", "Weight (kg). Optional; default is 75.", GH_ParamAccess.item, 75);
            pManager.AddTextParameter("Body Position", "Pos", "Body position ('Standing', 'Sitting', or 'Crouching'). Optional; default is Standing.", GH_ParamAccess.item, "Standing");
            pManager.AddNumberParameter("Clothing Insulation", "Icl", "Clothing insulation (clo). Optional; default is 0.9.", GH_ParamAccess.item, 0.9);
            pManager.AddNumberParameter("Metabolic Rate", "Met", "Metabolic rate (W). Optional; default is 80.", GH_ParamAccess.item, 80);
            pManager.AddTextParameter("Climate Type", "Climate", "Climate type ('Temperate' or 'Humid'). Optional; default is Temperate.", GH_ParamAccess.item, "Temperate");

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output indices 0 to 3 must match the SetData calls in SolveInstance.
            pManager.AddNumberParameter("PET", "PET", "Physiological Equivalent Temperature (deg C).", GH_ParamAccess.item);
            pManager.AddTextParameter("Thermal Stress", "Stress", "Thermal stress category based on PET.", GH_ParamAccess.item);
            pManager.AddTextParameter("Comfort", "Comfort", "Thermal comfort category.", GH_ParamAccess.item);
            pManager.AddTextParameter("Details", "Details", "Detailed calculation results.", GH_ParamAccess.item);
        }
        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            // Declare variables to hold the input values
            double airTemp = 0.0;
            double mrt = 0.0;
            double rh = 0.0;
            double windSpeed = 0.0;
            double pressure = 0.0;
            double height = 0.0;
            double weight = 0.0;
            double clo = 0.0;
            double met = 0.0;
            int age = 0;
            string sexString = "";
            string bodyPositionString = "";
            string climateTypeString = "";

            // Attempt to retrieve inputs from the data access object
            if (!DA.GetData(0, ref airTemp)) return;
            if (!DA.GetData(1, ref mrt)) return;
            if (!DA.GetData(2, ref rh)) return;
            if (!DA.GetData(3, ref windSpeed)) return;
            if (!DA.GetData(4, ref pressure)) return;
            if (!DA.GetData(5, ref age)) return;
            if (!DA.GetData(6, ref sexString)) return;
            if (!DA.GetData(7, ref height)) return;
            if (!DA.GetData(8, ref weight)) return;
            if (!DA.GetData(9, ref bodyPositionString)) return;
            if (!DA.GetData(10, ref clo)) return;
            if (!DA.GetData(11, ref met)) return;
            if (!DA.GetData(12, ref climateTypeString)) return;

            try
            {
                // Parse and validate enumeration values concisely
                bool sexParsed = Enum.TryParse(sexString, true, out PET_Hoeppe.Sex sex);
                bool bodyPositionParsed = Enum.TryParse(bodyPositionString, true, out PET_Hoeppe.BodyPosition bodyPosition);
                bool climateParsed = Enum.TryParse(climateTypeString, true, out PET_Hoeppe.Climate climate);

                // All three checks run before returning, so every invalid text input is reported
                // at once rather than one per solve.
                if (!sexParsed || !bodyPositionParsed || !climateParsed)
                {
                    if (!sexParsed)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid Sex value '{sexString}'. Use 'Male', 'Female', or 'Average'.");
                    if (!bodyPositionParsed)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid Body Position value '{bodyPositionString}'. Use 'Standing', 'Sitting', or 'Crouching'.");
                    if (!climateParsed)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid Climate Type value '{climateTypeString}'. Use 'Temperate' or 'Humid'.");
                    return;
                }

                // The metabolic rate is passed with the person rather than with the clothing.
                var person = new PET_Hoeppe.Person(age, sex, height, weight, bodyPosition, met);
                var environment = new PET_Hoeppe.Environment(airTemp, mrt, rh, windSpeed, pressure, climate);
                var clothing = new PET_Hoeppe.Clothing(clo);

                // The calculator takes the three objects together; Calculate returns the PET
                // value, both category strings and a Details collection of key-value pairs.
                var calculator = new PET_Hoeppe.PETCalculator(person, environment, clothing);
                var result = calculator.Calculate();

                // Set outputs
                DA.SetData(0, result.PET);
                DA.SetData(1, result.ThermalStress);
                DA.SetData(2, result.ComfortLevel);

                // Each detail becomes one line with its value rounded to two decimals. For
                // example, a value of 36.456 under key K is written as "- K: 36.46".
                var detailsBuilder = new System.Text.StringBuilder("Calculation Details:\n");
                foreach (var detail in result.Details)
                {
                    detailsBuilder.Append($"- {detail.Key}: {detail.Value:F2}\n");
                }
                DA.SetData(3, detailsBuilder.ToString());
            }
            catch (Exception ex)
            {
                // Any exception from building the inputs or from Calculate becomes an error
                // message instead of crashing the canvas. Outputs not already set before the
                // failure stay empty.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Calculation failed: {ex.Message}");
            }
        }
    }
}
