using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.RootFinding;

namespace OutdoorPlus.Metrics.PET_Hoeppe
{
    /// <summary>
    /// Implements the Physiological Equivalent Temperature (PET) calculation based on
    /// Höppe's 1999 model and the implementation from the Python library `pythermalcomfort`.
    /// This includes the core heat balance solver and PET calculation via bisection.
    /// </summary>
    public class PETCalculator
    {
        private readonly Person _person;
        private readonly Environment _env;
        private readonly Clothing _clothing;

        // --- Helper values calculated once ---
        private readonly double _vaporPressure;
        private readonly double _bodySurfaceArea;
        private readonly double _baseMetabolism;
        private readonly double _feff;
        private readonly double _effectiveRadiationArea;

        // --- Pre-calculated constants for the two modes (actual vs. reference) ---
        private readonly ModeConstants _actualMode;
        private readonly ModeConstants _referenceMode;

        // --- Thermophysiological Setpoints (from Python code) ---
        private const double CoreTemperatureSetPoint = 36.6;
        private const double SkinTemperatureSetPoint = 34.0;
        private const double BodyTemperatureSetPoint = 36.34;

        /// <summary>
        /// Pre-calculated constants that depend on the human's insulation (clothing, position)
        /// and external air speed. There are two sets: one for the "actual" environment and
        /// one for the "reference" environment used in the PET calculation.
        /// </summary>
        private readonly record struct ModeConstants(
            double Facl, double AClo, double Hc, double He, double DVent,
            double Vpa, double HTcl, double HEDiff, double FEcl, double REcl);

        /// <summary>
        /// Represents the results of the heat balance equations for a given set of temperatures.
        /// A result of zero for each balance indicates thermal equilibrium (steady state).
        /// </summary>
        private record SystemBalance(
            double CoreBalance, double SkinBalance, double ClothingBalance, double ScalarBalance,
            double Radiation, double Convection, double Evaporation, double SkinWettedness);

        /// <summary>
        /// Constructs the PET calculator and performs common upfront calculations.
        /// </summary>
        public PETCalculator(Person person, Environment environment, Clothing clothing)
        {
            _person = person;
            _env = environment;
            _clothing = clothing;

            // DuBois body surface area in m²; for example, 75 kg and 1.80 m give about 1.94 m².
            _bodySurfaceArea = 0.203 * Math.Pow(_person.WeightKg, 0.425) * Math.Pow(_person.HeightM, 0.725);
            // Magnus-type saturation pressure in hPa, scaled by relative humidity; at 20 °C and 50
            // % it comes to about 11.7 hPa.
            _vaporPressure = (_env.RelativeHumidityPercent / 100.0) * 6.105 * Math.Exp(17.27 * _env.AirTemperatureC / (237.7 + _env.AirTemperatureC));

            // Base metabolism calculation (Höppe's equations)
            double baseMetabolismMale = 3.45 * Math.Pow(_person.WeightKg, 0.75) * (1.0 + 0.004 * (30.0 - _person.Age) + 0.010 * (_person.HeightM * 100.0 / Math.Pow(_person.WeightKg, 1.0 / 3.0) - 43.4));
            double baseMetabolismFemale = 3.19 * Math.Pow(_person.WeightKg, 0.75) * (1.0 + 0.004 * (30.0 - _person.Age) + 0.018 * (_person.HeightM * 100.0 / Math.Pow(_person.WeightKg, 1.0 / 3.0) - 42.1));
            _baseMetabolism = _person.Sex == Sex.Male ? baseMetabolismMale : baseMetabolismFemale;

            // Fraction of the body surface that exchanges radiation, which is smaller when
            // sitting.
            _feff = (_person.Position == BodyPosition.Sitting) ? 0.696 : 0.725;
            _effectiveRadiationArea = _bodySurfaceArea * _feff;

            _actualMode = ComputeModeConstants(_clothing.InsulationClo, _env.WindSpeedMs, _person.MetabolicRateW, _vaporPressure);
            // Reference room: 0.9 clo, 0.1 m/s wind, 80 W activity and 12 hPa vapour pressure.
            // These inputs fix the reference-mode constants for every PET search.
            _referenceMode = ComputeModeConstants(0.9, 0.1, 80.0, 12.0);
        }

        /// <summary>
        /// Computes the mode-specific constants required for the heat balance equations.
        /// This logic is ported from the internal functions in the Python script.
        /// </summary>
        private ModeConstants ComputeModeConstants(double icl, double v, double activity, double vpa)
        {
            double AD = _bodySurfaceArea;
            double CLO = 1.0 + 0.31 * icl;

            double FCLA = (173.51 * icl - 2.36 - 100.76 * Math.Pow(icl, 2) + 19.28 * Math.Pow(icl, 3)) / 100.0;
            // The cubic fit for clothed-area fraction is capped at 1 so the unclothed share (1 -
            // Facl) used in Syst can never go negative.
            if (FCLA > 1) FCLA = 1.0;

            double TAC = AD * FCLA + AD * (CLO - 1.0);
            double FL;
            if (_person.Position == BodyPosition.Standing) FL = 2.67 + 6.5 * Math.Pow(v, 0.67);
            else if (_person.Position == BodyPosition.Sitting) FL = 2.26 + 7.42 * Math.Pow(v, 0.67);
            else FL = 8.6 * Math.Pow(v, 0.513) * Math.Pow(_env.Pressure / PetConstants.StandardPressureHPa, 0.55);

            // M is the total metabolic heat per unit surface area in W/m², activity plus base
            // metabolism, and it feeds the core balance as mode.He.
            double M = (activity + _baseMetabolism) / AD;
            double HEV = M * 1.44e-6;
            double ICL = icl / 6.45;

            double FAREA;
            // FAREA stays 0 when icl is 0 or below; the two ratios below then divide by zero and
            // reach DFAC_LA as infinity or NaN.
            if (icl >= 2) FAREA = 1.0;
            else if (icl > 0.6) FAREA = (_person.HeightM - 0.2) / _person.HeightM;
            else if (icl > 0.3) FAREA = 0.5;
            else if (icl > 0.0) FAREA = 0.1;
            else FAREA = 0.0;

            double FAC_LA2 = AD * (CLO - 1.0 + FCLA) / (6.28 * _person.HeightM * FAREA);
            double FAC_LA = FCLA * AD / (6.28 * _person.HeightM * FAREA);

            double facLaDifference = FAC_LA2 - FAC_LA;
            double DFAC_LA;
            // With near-equal ratios or negligible insulation the logarithmic form is 0/0, so a
            // very large conductance stands in and skin and clothing temperatures track each
            // other.
            if (Math.Abs(facLaDifference) < 1e-6 || ICL < 1e-6) DFAC_LA = 1e6;
            else DFAC_LA = 6.28 * _person.HeightM * FAREA * facLaDifference / (ICL * Math.Log(FAC_LA2 / FAC_LA) * TAC);

            double HIF = FL * 1.67;
            double FEC = 1.0 / (1.0 + 0.92 * FL * ICL);
            double REC = (1.0 / (CLO * FL) + ICL) / (0.6345999999999999);

            // Positional order matters: record fields Hc, He, DVent and HTcl receive FL, M, HEV
            // and DFAC_LA, which is the meaning Syst reads them with.
            return new ModeConstants(FCLA, TAC, FL, M, HEV, vpa, DFAC_LA, HIF, FEC, REC);
        }

        public PETResult Calculate()
        {
            var (core, skin, cloth) = SolveForStableTemperatures();

            if (double.IsNaN(core))
            {
                return new PETResult(double.NaN, "Solver Failed", "N/A", new Dictionary<string, double>());
            }

            double petValue = SolveForPetBisection((core, skin, cloth));
            var (stressCategory, comfortCategory) = GetThermalCategories(petValue, _env.Climate);

            // Calculate final details for the output dictionary
            var status = Syst(new[] { core, skin, cloth }, _env.AirTemperatureC, _env.MeanRadiantTemperatureC, false);

            return new PETResult(
                petValue,
                GetStressLevel(stressCategory),
                comfortCategory == 1 ? "Comfortable" : "Not Comfortable",
                new Dictionary<string, double>
                {
                    { "Core Temperature (°C)", core },
                    { "Skin Temperature (°C)", skin },
                    { "Clothing Temperature (°C)", cloth },
                    { "Skin Wettedness", status.SkinWettedness },
                    { "Heat Loss Convection (W/m²)", status.Convection },
                    { "Heat Loss Radiation (W/m²)", status.Radiation },
                    { "Heat Loss Evaporation (W/m²)", status.Evaporation }
                }
            );
        }

        private (double core, double skin, double cloth) SolveForStableTemperatures()
        {
            double[] guess = { 38.0, 40.0, 40.0 };
            // Broyden's method drives the three balances (core, skin, clothing) to zero together,
            // to an absolute tolerance of 1E-8 within at most 10000 iterations; the warm start
            // (38, 40, 40) is the shared initial point. A solve that does not converge comes back
            // as NaN, which Calculate checks before any further step.
            if (!Broyden.TryFindRootWithJacobianStep(t =>
                {
                    var balance = Syst(t, _env.AirTemperatureC, _env.MeanRadiantTemperatureC, false);
                    return new[] { balance.CoreBalance, balance.SkinBalance, balance.ClothingBalance };
                }, guess, 1E-8, 10000, 1E-4, out double[] solution))
                return (double.NaN, double.NaN, double.NaN);
            return (solution[0], solution[1], solution[2]);
        }

        private double SolveForPetBisection((double core, double skin, double cloth) stableTemps)
        {
            double[] stableTemperatures = { stableTemps.core, stableTemps.skin, stableTemps.cloth };
            double lowerBound = -40.0, upperBound = 60.0;

            // In PET mode the body temperatures stay fixed at the outdoor solution while air and
            // radiant temperature are set equal. This reference room uses the reference constants
            // from the constructor.
            var balanceLow = Syst(stableTemperatures, lowerBound, lowerBound, true);
            if (double.IsNaN(balanceLow.ScalarBalance)) return double.NaN;

            double balanceLowScalar = balanceLow.ScalarBalance;

            // Bisection method to find the temperature that nullifies the scalar balance
            while (upperBound - lowerBound > 1E-8)
            {
                double mid = (lowerBound + upperBound) / 2.0;
                // Once the interval is too narrow for a double midpoint to fall strictly inside
                // it, mid equals one bound, and this break ends what would otherwise be an endless
                // loop.
                if (mid == lowerBound || mid == upperBound) break;

                var balanceMid = Syst(stableTemperatures, mid, mid, true);
                if (double.IsNaN(balanceMid.ScalarBalance)) return double.NaN;

                // The root stays bracketed between lowerBound and upperBound: when the low end and
                // the midpoint have opposite signs the root is below mid, otherwise it is above
                // and mid's balance becomes the new low-end value. Sign 0 on either side moves the
                // lower bound. No check is made that the scalar balance at 60 °C differs in sign
                // from the one at -40 °C, so a PET outside that range ends up at an edge.
                if (Math.Sign(balanceLowScalar) * Math.Sign(balanceMid.ScalarBalance) < 0)
                {
                    upperBound = mid;
                }
                else
                {
                    lowerBound = mid;
                    balanceLowScalar = balanceMid.ScalarBalance;
                }
            }
            return (lowerBound + upperBound) / 2.0;
        }

        private SystemBalance Syst(double[] T, double Ta, double Tmrt, bool isPetCalculation)
        {
            double tcore = T[0], tsk = T[1], tcl = T[2];
            double AD = _bodySurfaceArea;

            var mode = isPetCalculation ? _referenceMode : _actualMode;

            // --- Heat Loss Equations ---

            // (EQ) Convective heat loss from the body surface
            double tatm = (0.47 * Ta) + 21.0;
            // Respiratory heat exchange: exhaled air is taken to be at 0.47·Ta + 21 °C, and the
            // sensible and latent parts are weighted by the ventilation factor DVent.
            double Hc = PetConstants.SpecificHeatOfAir * (Ta - tatm) * mode.DVent;
            double TNBP = 6.11 * Math.Pow(10, ((7.45 * tatm) / (235.0 + tatm)));
            double Hd = 1507660.0 / _env.Pressure * (mode.Vpa - TNBP) * mode.DVent;
            double CTV = Hc + Hd;

            // (EQ) Sweat production
            double TBODY = 0.1 * tsk + 0.9 * tcore;
            double BSW = Suda(TBODY, tsk);
            double ESW = 2420.0 * BSW / 3600.0;

            // (EQ) Water vapor pressure at skin temperature
            double TNBP_sk = 6.105 * Math.Exp(17.27 * tsk / (237.7 + tsk));

            // (EQ) Max evaporative heat loss from sweat
            double EMAX = mode.HEDiff * mode.FEcl * (TNBP_sk - mode.Vpa);
            // Sweat evaporation cannot exceed the environment's evaporative capacity, and
            // wettedness is the fraction of that capacity in use, so it stays in [0, 1] whenever
            // EMAX > 0.
            if (ESW > EMAX) ESW = EMAX;

            // (EQ) Skin wettedness
            double SKW = EMAX > 0 ? (ESW / EMAX) : 0;

            // (EQ) Latent heat loss from skin (insensible perspiration + sweat)
            double EPR = -((1.0 - SKW) * (TNBP_sk - mode.Vpa) / mode.REcl + ESW);

            // (EQ) Radiative heat loss
            double tmrtk = Math.Pow(Tmrt + 273.15, 4);
            double RA = _effectiveRadiationArea * (1.0 - mode.Facl) * PetConstants.SkinEmissivity * (PetConstants.StefanBoltzmann * (tmrtk - Math.Pow(tsk + 273.15, 4))) / AD;
            double RBODY = _feff * mode.AClo * PetConstants.ClothingEmissivity * (PetConstants.StefanBoltzmann * (tmrtk - Math.Pow(tcl + 273.15, 4))) / AD;
            double HERES = RA + RBODY;

            // (EQ) Convective heat loss from skin and clothing surfaces respectively
            double CA = mode.Hc * (Ta - tsk) * AD * (1.0 - mode.Facl) / AD;
            double CBODY = mode.Hc * (Ta - tcl) * mode.AClo / AD;
            double TOTHERM = CA + CBODY;

            // --- (EQ) Core Balance (Eq. 28) ---
            double vasoc = VasoC(tcore, tsk);
            // Core-to-skin heat flow comes from skin blood flow (VasoC, capped at 90) plus a fixed
            // tissue conductance of 5.28.
            double HF = (vasoc / 3600.0 * PetConstants.BloodSpecificHeat + 5.28) * (tcore - tsk);
            double W = mode.He - CTV - HF;

            // --- (EQ) Skin Balance (Eq. 31) ---
            double STR = RA + CA + EPR + HF - mode.HTcl * (tsk - tcl);

            // --- (EQ) Clothing Balance (Eq. 32) ---
            double STRG = CBODY + RBODY + mode.HTcl * (tsk - tcl);

            // --- (EQ) Scalar Balance (Eq. from Appendix) ---
            double STRS = mode.He - CTV + HERES + TOTHERM + EPR;

            return new SystemBalance(W, STR, STRG, STRS, HERES, TOTHERM, EPR, SKW);
        }

        private double VasoC(double tcore, double tsk)
        {
            double vaso1 = Math.Max(0, SkinTemperatureSetPoint - tsk);
            double vaso2 = Math.Max(0, tcore - CoreTemperatureSetPoint);
            // Blood flow rises with core warmth above 36.6 °C and falls with skin cooling below 34
            // °C; for example, core 37.0 and skin 33.0 give (6.3 + 30) / 1.5 = 24.2.
            double VASOC = (6.3 + 75.0 * vaso2) / (1.0 + 0.5 * vaso1);
            return Math.Min(VASOC, 90.0);
        }

        private double Suda(double tbody, double tsk)
        {
            double sweat = Math.Max(0, tbody - BodyTemperatureSetPoint);
            // Sweat rate grows linearly with mean body temperature above 36.34 °C and is capped at
            // 500; below the setpoint it is 0.
            return Math.Min(0.30494 * sweat, 500.0);
        }

        private (int stress, int comfort) GetThermalCategories(double petValue, Climate climate)
        {
            int stress = 0, comfort = 0;
            // Any climate other than Temperate uses the second table, which is shifted warmer.
            // Comfort is 1 only in the no-stress band.
            if (climate == Climate.Temperate)
            {
                if (petValue < 4.0) stress = -4;
                else if (petValue < 8.0) stress = -3;
                else if (petValue < 13.0) stress = -2;
                else if (petValue < 18.0) stress = -1;
                else if (petValue <= 23.0) { stress = 0; comfort = 1; }
                else if (petValue <= 29.0) stress = 1;
                else if (petValue <= 35.0) stress = 2;
                else if (petValue <= 41.0) stress = 3;
                else stress = 4;
            }
            else // Cold climate
            {
                if (petValue < 14.0) stress = -4;
                else if (petValue < 18.0) stress = -3;
                else if (petValue < 22.0) stress = -2;
                else if (petValue < 26.0) stress = -1;
                else if (petValue <= 30.0) { stress = 0; comfort = 1; }
                else if (petValue <= 34.0) stress = 1;
                else if (petValue <= 38.0) stress = 2;
                else if (petValue <= 42.0) stress = 3;
                else stress = 4;
            }
            return (stress, comfort);
        }

        /// <summary>
        /// Only the integers -4..4 from GetThermalCategories are mapped; anything else gives
        /// "Unknown".
        /// </summary>
        private string GetStressLevel(int effectPet) => effectPet switch
        {
            -4 => "Extreme cold stress",
            -3 => "Strong cold stress",
            -2 => "Moderate cold stress",
            -1 => "Slight cold stress",
            0 => "No thermal stress",
            1 => "Slight heat stress",
            2 => "Moderate heat stress",
            3 => "Strong heat stress",
            4 => "Extreme heat stress",
            _ => "Unknown"
        };
    }
}
