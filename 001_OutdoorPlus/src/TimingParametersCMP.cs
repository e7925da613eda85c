/*
 * Builds the timing part of a simulation: an end time and, when weather is supplied, stepwise time
 * series for sky cover, temperature, humidity, direct and diffuse radiation, and the sun
 * direction. SolveInstance reads the optional inputs and resolves the weather through
 * WeatherInput.TryResolve, stopping with an error message if that fails. BuildSetting indexes the
 * weather arrays by hour of year and converts each value to invariant-culture text. It then emits
 * one Entry per series per step, each holding a (time value) pair.
 */
using System.Globalization;
using MetaFOAM;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace OutdoorPlus
{
    public class TimingParametersCMP : GH_Component
    {
        public TimingParametersCMP() : base("Timing Parameters", "Timing",
              "Define simulation timing and optional weather-driven time series.\nOutdoorPlus", "Eddy3D", "13 | Outdoor+ · Simulation")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.timingparameters);

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("FCED9745-61ED-4475-A558-7E06FA2494BE");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A generic input so that one slot can carry either form described; how it is
            // interpreted is decided by WeatherInput.TryResolve.
            pManager.AddGenericParameter("Weather", "Weather", "Optional Weather object or EPW file path for weather-driven time series.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Start Day", "StartDay", "Day-of-year index to start (0-based). Optional; default is 0.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Start Hour", "StartHour", "Hour of day to start (0-23). Optional; default is 0.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Duration (Hours)", "Hours", "Simulation duration in hours. Optional; default is 24.", GH_ParamAccess.item);
            for (int i = 0; i < 4; i++) pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Timing Settings", "Timing", "Simulation timing settings.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int startDay = 0;
            int startTime = 0;
            int duration = 24;
            // hasInput is false both for an unconnected input and for a null item. In that case no
            // weather is resolved and only endTime is written.
            object weatherObj = null; bool hasInput = DA.GetData(0, ref weatherObj) && weatherObj != null;

            DA.GetData(1, ref startDay);
            DA.GetData(2, ref startTime);
            DA.GetData(3, ref duration);

            Weather? weather = null;
            // TryResolve runs only when something was supplied. On failure no output is set, so
            // components downstream receive no timing.
            if (hasInput && !WeatherInput.TryResolve(weatherObj, out weather, out var weatherError))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, weatherError);
                return;
            }
            // BuildSetting throws for a non-positive duration or for a period that runs past the
            // weather range, and those exceptions propagate out of SolveInstance.
            DA.SetData(0, BuildSetting(weather, startDay, startTime, duration));
        }

        /// <summary>
        /// deltaT is the number of seconds per step, 3600 by default, so each step reads one
        /// weather row; with a duration of 24, endTime is 24 × 3600 = 86400.
        /// </summary>
        public static MetaFOAM.Setting BuildSetting(
            Weather? weather,
            int startDay,
            int startTime,
            int duration,
            double deltaT = 3600)
        {
            // Zero or negative durations are rejected before anything is built.
            if (duration <= 0)
            {
                throw new Exception("Duration cannot be smaller than 1");
            }

            var variables = new List<Entry>
            {
                new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("endTime"), duration * deltaT, false),
            };

            var times = new List<double>();
            // times holds one start time per step: 0, 3600, …, (duration − 1) × 3600. Its length
            // equals the number of weather values gathered below, which lets the second loop index
            // all the lists together.
            for (var i = 0f; i < duration; i += 1)
            {
                times.Add(i * deltaT);
            }

            if (weather != null)
            {
                var cloudT = new List<string>();
                var t = new List<string>();
                var wet = new List<string>();
                var diret = new List<string>();
                var diffuset = new List<string>();
                var sunVecT = new List<string>();
                for (var i = 0; i < duration; i++)
                {
                    // The hour-of-year index is i + startDay × 24 + startTime; for example, day 2
                    // at hour 6 starts at 54. Any index past 8759, which is 365 × 24 − 1, throws
                    // before the arrays are read.
                    if (i + startDay * 24 + startTime > 8759)
                    {
                        throw new Exception("Simulation period goes over the values in the weather data. Modify start day and/or duration");
                    }
                    // Sky cover is divided by 10, so 7 becomes 0.7. InvariantCulture keeps a dot
                    // as the decimal separator on any locale.
                    cloudT.Add($"{Convert.ToString(weather.TotalSkyCover[i + startDay * 24 + startTime] / 10.0, CultureInfo.InvariantCulture)}");
                    // Adding 273.15 converts Celsius to Kelvin, so 20 becomes 293.15.
                    t.Add($"{Convert.ToString(weather.DryBulbTemp[i + startDay * 24 + startTime] + 273.15, CultureInfo.InvariantCulture)}");
                    wet.Add($"{Convert.ToString(weather.AbsoluteHumidity[i + startDay * 24 + startTime], CultureInfo.InvariantCulture)}");
                    diret.Add($"{Convert.ToString(weather.DirectNormalRadiation[i + startDay * 24 + startTime], CultureInfo.InvariantCulture)}");
                    diffuset.Add($"{Convert.ToString(weather.DiffuseHorizontalRadiation[i + startDay * 24 + startTime], CultureInfo.InvariantCulture)}");
                    // Elevation and azimuth (clockwise from north) are converted from degrees to
                    // radians. The unit vector, +X east and +Y north, then has x = cos(el)sin(az),
                    // y = cos(el)cos(az) and z = sin(el); at 90° elevation it is (0 0 1).
                    var sunElevation = Math.PI * weather.SolarElevation[i + startDay * 24 + startTime] / 180;
                    var sunAzmuth = Math.PI * weather.SolarAzi[i + startDay * 24 + startTime] / 180;
                    var ex = Math.Cos(sunElevation) * Math.Sin(sunAzmuth);
                    var ey = Math.Cos(sunElevation) * Math.Cos(sunAzmuth);
                    var ez = Math.Sin(sunElevation);
                    // FormattableString.Invariant formats all three components with a dot decimal,
                    // inside one parenthesised triple.
                    sunVecT.Add(FormattableString.Invariant($"({ex} {ey} {ez})"));
                }
                for (int timeStepIndex = 0; timeStepIndex < times.Count; timeStepIndex++)
                {
                    // Each series gets entries keyed by the step index, with values such as (3600
                    // 293.15). The series for the air region go under the zero folder, while the
                    // radiation and sun-vector series go under constant.
                    var cloudPair = new Entry(new Address(TopFolder.zero, "air", "cloudCover"), new EntryKey($"{timeStepIndex}"), $"({times[timeStepIndex]} {cloudT[timeStepIndex]})");
                    var TidPair = new Entry(new Address(TopFolder.zero, "air", "Tambient"), new EntryKey($"{timeStepIndex}"), $"({times[timeStepIndex]} {t[timeStepIndex]})");
                    var wetPair = new Entry(new Address(TopFolder.zero, "air", "wambient"), new EntryKey($"{timeStepIndex}"), $"({times[timeStepIndex]} {wet[timeStepIndex]})");
                    var idnPair = new Entry(new Address(TopFolder.constant, "IDN"), new EntryKey($"{timeStepIndex}"), $"({times[timeStepIndex]} {diret[timeStepIndex]})");
                    var idifPair = new Entry(new Address(TopFolder.constant, "Idif"), new EntryKey($"{timeStepIndex}"), $"({times[timeStepIndex]} {diffuset[timeStepIndex]})");
                    var sunVecPair = new Entry(new Address(TopFolder.constant, "sunPosVector"), new EntryKey($"{timeStepIndex}"), $"({times[timeStepIndex]} {sunVecT[timeStepIndex]})");
                    variables.Add(cloudPair);
                    variables.Add(TidPair);
                    variables.Add(wetPair);
                    variables.Add(idnPair);
                    variables.Add(idifPair);
                    variables.Add(sunVecPair);
                }
            }

            return new MetaFOAM.Setting(variables);
        }
    }
}
