/*
 * Turns air temperature, humidity, wind and mean radiant temperature into a UTCI value, then into
 * a stress category and its label. CalcCorrectBounds clamps its inputs, gets vapour pressure from
 * SaturationVapourPressureHPa, and adds a polynomial of 210 terms in the coefficient table to the
 * clamped air temperature. ThermalStressCategory maps that value to an integer from -5 to 5, and
 * CategoryName turns the integer into text through the Names table. The only shared state is the
 * two read-only tables, so the calls may run in any order and from any thread.
 */
using System;

namespace Radiance
{
    /// <summary>
    /// Universal Thermal Climate Index: the sixth-order polynomial approximation in air
    /// temperature, wind speed at 10 m, the radiant-minus-air temperature difference and vapour
    /// pressure, and the thermal-stress categories of its scale.
    /// </summary>
    public static class Utci
    {
        /// <summary>
        /// The 210 coefficients, ordered by the powers of vapour pressure (kPa), then of Tmrt - Ta,
        /// then of wind speed, then of air temperature, each rising from 0 with a total degree of
        /// at most 6.
        /// </summary>
        static readonly double[] C =
        {
            6.07562052E-01, -2.27712343E-02, 8.06470249E-04, -1.54271372E-04, -3.24651735E-06, 7.32602852E-08, 1.35959073E-09,
            -2.25836520E+00, 8.80326035E-02, 2.16844454E-03, -1.53347087E-05, -5.72983704E-07, -2.55090145E-09,
            -7.51269505E-01, -4.08350271E-03, -5.21670675E-05, 1.94544667E-06, 1.14099531E-08,
            1.58137256E-01, -6.57263143E-05, 2.22697524E-07, -4.16117031E-08,
            -1.27762753E-02, 9.66891875E-06, 2.52785852E-09,
            4.56306672E-04, -1.74202546E-07,
            -5.91491269E-06,
            3.98374029E-01, 1.83945314E-04, -1.73754510E-04, -7.60781159E-07, 3.77830287E-08, 5.43079673E-10,
            -2.00518269E-02, 8.92859837E-04, 3.45433048E-06, -3.77925774E-07, -1.69699377E-09,
            1.69992415E-04, -4.99204314E-05, 2.47417178E-07, 1.07596466E-08,
            8.49242932E-05, 1.35191328E-06, -6.21531254E-09,
            -4.99410301E-06, -1.89489258E-08,
            8.15300114E-08,
            7.55043090E-04, -5.65095215E-05, -4.52166564E-07, 2.46688878E-08, 2.42674348E-10,
            1.54547250E-04, 5.24110970E-06, -8.75874982E-08, -1.50743064E-09,
            -1.56236307E-05, -1.33895614E-07, 2.49709824E-09,
            6.51711721E-07, 1.94960053E-09,
            -1.00361113E-08,
            -1.21206673E-05, -2.18203660E-07, 7.51269482E-09, 9.79063848E-11,
            1.25006734E-06, -1.81584736E-09, -3.52197671E-10,
            -3.36514630E-08, 1.35908359E-10,
            4.17032620E-10,
            -1.30369025E-09, 4.13908461E-10, 9.22652254E-12,
            -5.08220384E-09, -2.24730961E-11,
            1.17139133E-10,
            6.62154879E-10, 4.03863260E-13,
            1.95087203E-12,
            -4.73602469E-12,
            5.12733497E+00, -3.12788561E-01, -1.96701861E-02, 9.99690870E-04, 9.51738512E-06, -4.66426341E-07,
            5.48050612E-01, -3.30552823E-03, -1.64119440E-03, -5.16670694E-06, 9.52692432E-07,
            -4.29223622E-02, 5.00845667E-03, 1.00601257E-06, -1.81748644E-06,
            -1.25813502E-03, -1.79330391E-04, 2.34994441E-06,
            1.29735808E-04, 1.29064870E-06,
            -2.28558686E-06,
            -3.69476348E-02, 1.62325322E-03, -3.14279680E-05, 2.59835559E-06, -4.77136523E-08,
            8.64203390E-03, -6.87405181E-04, -9.13863872E-06, 5.15916806E-07,
            -3.59217476E-05, 3.28696511E-05, -7.10542454E-07,
            -1.24382300E-05, -7.38584400E-09,
            2.20609296E-07,
            -7.32469180E-04, -1.87381964E-05, 4.80925239E-06, -8.75492040E-08,
            2.77862930E-05, -5.06004592E-06, 1.14325367E-07,
            2.53016723E-06, -1.72857035E-08,
            -3.95079398E-08,
            -3.59413173E-07, 7.04388046E-07, -1.89309167E-08,
            -4.79768731E-07, 7.96079978E-09,
            1.62897058E-09,
            3.94367674E-08, -1.18566247E-09,
            3.34678041E-10,
            -1.15606447E-10,
            -2.80626406E+00, 5.48712484E-01, -3.99428410E-03, -9.54009191E-04, 1.93090978E-05,
            -3.08806365E-01, 1.16952364E-02, 4.95271903E-04, -1.90710882E-05,
            2.10787756E-03, -6.98445738E-04, 2.30109073E-05,
            4.17856590E-04, -1.27043871E-05,
            -3.04620472E-06,
            5.14507424E-02, -4.32510997E-03, 8.99281156E-05, -7.14663943E-07,
            -2.66016305E-04, 2.63789586E-04, -7.01199003E-06,
            -1.06823306E-04, 3.61341136E-06,
            2.29748967E-07,
            3.04788893E-04, -6.42070836E-05, 1.16257971E-06,
            7.68023384E-06, -5.47446896E-07,
            -3.59937910E-08,
            -4.36497725E-06, 1.68737969E-07,
            2.67489271E-08,
            3.23926897E-09,
            -3.53874123E-02, -2.21201190E-01, 1.55126038E-02, -2.63917279E-04,
            4.53433455E-02, -4.32943862E-03, 1.45389826E-04,
            2.17508610E-04, -6.66724702E-05,
            3.33217140E-05,
            -2.26921615E-03, 3.80261982E-04, -5.45314314E-09,
            -7.96355448E-04, 2.53458034E-05,
            -6.31223658E-06,
            3.02122035E-04, -4.77403547E-06,
            1.73825715E-06,
            -4.09087898E-07,
            6.14155345E-01, -6.16755931E-02, 1.33374846E-03,
            3.55375387E-03, -5.13027851E-04,
            1.02449757E-04,
            -1.48526421E-03, -4.11469183E-05,
            -6.80434415E-06,
            -9.77675906E-06,
            8.82773108E-02, -3.01859306E-03,
            1.04452989E-03,
            2.47090539E-04,
            1.48348065E-03,
        };

        /// <summary>
        /// UTCI (°C) for air temperature ta (°C), relative humidity rh (%), wind speed at 10 m
        /// (m/s) and mean radiant temperature tmrt (°C). Inputs are held to the range the
        /// approximation was fitted on: Ta -50..50 °C, wind 0.5..17 m/s, Tmrt - Ta -30..70 K.
        /// </summary>
        public static double CalcCorrectBounds(double ta, double rh, double wind, double tmrt)
        {
            // Air temperature is clamped first, so the radiant difference and the vapour pressure
            // below both use the clamped value. For example, ta 60 with tmrt 80 becomes ta 50 with
            // a difference of 30.
            ta = Math.Max(-50, Math.Min(50, ta));
            // A wind of 0.2 m/s is raised to 0.5 here; a wind of 20 m/s is lowered to 17.
            double va = Math.Max(0.5, Math.Min(17, wind));
            double dTmrt = Math.Max(-30, Math.Min(70, tmrt - ta));
            // The saturation pressure in hPa is scaled by rh/100 to get the actual pressure in
            // hPa. Dividing by 10 gives kPa, the unit the coefficients expect. Relative humidity
            // is not clamped.
            double pa = SaturationVapourPressureHPa(ta) * rh / 100.0 / 10.0;

            // k walks C in the same order as the loops nest, so reordering the loops would pair
            // coefficients with the wrong terms. Four powers whose total is at most 6 give exactly
            // 210 terms, one for each entry of C.
            double sum = 0;
            int k = 0;
            double pPa = 1;
            // Each power is built by repeated multiplication as its loop advances rather than with
            // Math.Pow. The d=0, c=0, b=0 pass uses C[0..6] for ta^0..ta^6, and the b=1 pass then
            // uses the next six entries.
            for (int d = 0; d <= 6; d++, pPa *= pa)
            {
                double pD = pPa;
                for (int c = 0; c <= 6 - d; c++, pD *= dTmrt)
                {
                    double pV = pD;
                    for (int b = 0; b <= 6 - d - c; b++, pV *= va)
                    {
                        double pT = pV;
                        for (int a = 0; a <= 6 - d - c - b; a++, pT *= ta) sum += C[k++] * pT;
                    }
                }
            }
            // The polynomial gives an offset that is added to the clamped air temperature, not to
            // the caller's original value.
            return ta + sum;
        }

        /// <summary>Saturation vapour pressure over water (hPa), Hardy's ITS-90 formulation.</summary>
        static double SaturationVapourPressureHPa(double ta)
        {
            double[] g = { -2.8365744E3, -6.028076559E3, 1.954263612E1, -2.737830188E-2, 1.6261698E-5, 7.0229056E-10, -1.8680009E-13 };
            // The log term and the seven g terms have powers of the Kelvin temperature from -2
            // (i=0) up to 4 (i=6).
            double tk = ta + 273.15, es = 2.7150305 * Math.Log(tk);
            for (int i = 0; i < g.Length; i++) es += g[i] * Math.Pow(tk, i - 2);
            // The exponential gives pascals, and multiplying by 0.01 converts them to the hPa this
            // method returns.
            return Math.Exp(es) * 0.01;
        }

        /// <summary>
        /// The eleven-step stress scale: 0 = no thermal stress (9 to 26 °C), -1..-5 slight to
        /// extreme cold stress, +1..+5 slight to extreme heat stress.
        /// </summary>
        public static int ThermalStressCategory(double utci)
        {
            // Each threshold is an inclusive lower bound checked from hottest down, so exactly 26
            // gives 1 while 25.9 gives 0. A NaN fails every comparison and falls through to -5.
            if (utci >= 46) return 5;
            if (utci >= 38) return 4;
            if (utci >= 32) return 3;
            if (utci >= 28) return 2;
            if (utci >= 26) return 1;
            // The no-stress band is 9 up to, but not including, 26.
            if (utci >= 9) return 0;
            if (utci >= 0) return -1;
            if (utci >= -13) return -2;
            if (utci >= -27) return -3;
            if (utci >= -40) return -4;
            return -5;
        }

        /// <summary>
        /// The order runs from coldest to hottest so that category + 5 indexes it: -5 maps to entry
        /// 0, and 0 maps to "No thermal stress".
        /// </summary>
        static readonly string[] Names =
        {
            "Extreme cold stress", "Very strong cold stress", "Strong cold stress", "Moderate cold stress", "Slight cold stress",
            "No thermal stress",
            "Slight heat stress", "Moderate heat stress", "Strong heat stress", "Very strong heat stress", "Extreme heat stress",
        };

        /// <summary>
        /// Any value outside -5..5 gives "Unknown" instead of indexing past the table.
        /// </summary>
        public static string CategoryName(int category) => category >= -5 && category <= 5 ? Names[category + 5] : "Unknown";
    }
}
