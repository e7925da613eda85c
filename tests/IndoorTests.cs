/*
 * Solves the indoor components: CO2 and viral emitters that turn a zone box and a rate into an
 * IndoorScalarSource, and a wall that converts a Celsius temperature.
 */
using MetaFOAM;
using Xunit;

namespace Tests
{
    public class IndoorTests
    {
        [Fact]
        public void Co2EmitterGivesACo2SourceForItsZone()
        {
            var def = Host.Solve("e = CO2 Emitter\ne.Zone = box 0,0,0 2,3,2.5\ne.Injection Rate = 0.0002");
            var src = Assert.IsType<IndoorScalarSource>(def.Output("e", "Source"));
            Assert.Equal("CO2", src.Field);
            Assert.Equal(0.0002, src.Rate);
            Assert.Equal(2.5, src.Bounds.Max.Z);
        }

        [Fact]
        public void ViralEmitterGivesAViralSource()
        {
            var def = Host.Solve("v = Viral Emitter\nv.Zone = box 1,1,0 2,2,2");
            var src = Assert.IsType<IndoorScalarSource>(def.Output("v", "Source"));
            Assert.Equal("viral", src.Field);
            // With no Injection Rate given, the viral emitter uses 0.0001076.
            Assert.Equal(0.0001076, src.Rate);
        }

        [Fact]
        public void EmitterWithADegenerateZoneReportsTheErrorAndOutputsNothing()
        {
            // A box of zero height is degenerate, so the emitter outputs nothing and reports the
            // error.
            var def = Host.Solve("e = CO2 Emitter\ne.Zone = box 0,0,0 2,3,0");
            Assert.Null(def.Output("e", "Source"));
            Assert.Contains("e: Error: A valid Zone box is required.", def.Report());
        }

        [Fact]
        public void IndoorWallConvertsCelsiusToKelvin()
        {
            var def = Host.Solve("w = Indoor Wall\nw.T = 21");
            // 21 + 273.15 = 294.15.
            Assert.Equal(294.15, (double)def.Output("w", "Wall Temperature"), 9);
        }
    }
}
