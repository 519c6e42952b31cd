using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MELVANIA;
using Xunit;

namespace MELVANIA.Tests
{
    /// <summary>
    /// Phases 1A and 1B on a small closed network: surface junction 1 (the start junction,
    /// 1000 ft up), intake shaft 1-2, two ways 2-3-4 and 2-4 underground, return shaft 4-5 and
    /// the fan airway 5-1 on the surface.
    /// </summary>
    public class SteadyStateTests
    {
        private static MFireConfig Network(Action<MFireConfig> change = null)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            MFireConfig c = new MFireConfig();
            c.ReferenceTemperature = 60; c.ReferenceDensity = 0.075;
            c.MaxTemperatureIterations = 30; c.MaxDynamicIterations = 50;
            c.TimeIncrement = 60; c.TimeSpan = 10; c.OutputDetail = 1; c.TimeIntervalForReport = 5;
            c.TimeIntervalForVerboseReport = 5; c.FanCurveBoundry = 1; c.StartJunction = 1;
            c.StartJunctionTemperature = 60; c.TimeEquillibrium = 8760; c.FumeCriteria = 0.001;
            c.CH4Criteria = 0.001; c.TemperatureCriteria = 0.01; c.PressureDropWarningLimit = 0.01;
            c.FumeWarningLimit = 0.5; c.CH4WarningLimit = 1; c.TemperatureLimit = 120;
            c.AverageDiffusivity = 0.04; c.AverageConductivity = 1.5; c.AverageFrictionFactor = 50;
            c.AverageLength = 1000; c.AverageCrossSection = 100; c.AveragePerimiter = 40;
            double[] elevation = { 1000, 0, 0, 0, 1000 };
            for (int j = 0; j < 5; j++)
            {
                c.Junctions.Add(new Junction { Number = j + 1, Temperature = 60, Elevation = elevation[j] });
            }
            int[,] ends = { { 1, 2 }, { 2, 3 }, { 3, 4 }, { 2, 4 }, { 4, 5 }, { 5, 1 } };
            double[] resistance = { 10, 20, 20, 30, 10, 0 };
            for (int i = 0; i < 6; i++)
            {
                c.Airways.Add(new Airway
                {
                    Number = i + 1, StartJunction = ends[i, 0], EndJunction = ends[i, 1], Type = (i == 5) ? 1 : 0,
                    Resistance = resistance[i], FlowRate = 50000, FrictionFactor = 50, Length = 1000,
                    CrossSectionalArea = 100, Perimeter = 40, ThermalDefusivity = 0.04, ThermalConductivity = 1.5,
                    RockTemperature = 80
                });
            }
            Fan fan = new Fan { AirwayNo = 6, DataCount = 5 };
            double[] q = { 0, 50000, 100000, 150000, 180000 };
            double[] p = { 6, 5.5, 4, 1.5, 0 };
            for (int k = 0; k < 5; k++)
            {
                fan.AddData(q[k], p[k]);
            }
            c.Fans.Add(fan);
            change?.Invoke(c);
            string file = Path.Combine(Path.GetTempPath(), "steady-" + Guid.NewGuid().ToString("N") + ".xml");
            c.Save(file, true);
            EngineeringUnits units = EngineeringUnits.Imperial;
            MFireConfig loaded = MFireConfig.LoadMFire(file, EngineeringUnits.Imperial, ref units);
            File.Delete(file);
            return loaded;
        }

        private static string Run1A(MFireConfig c)
        {
            StringBuilder text = new StringBuilder();
            COutput.Instance().OnOutputReceived += Collect;
            try
            {
                c.InitMFire1A();
                Assert.True(c.DoMFire1a());
            }
            finally
            {
                COutput.Instance().OnOutputReceived -= Collect;
            }
            return text.ToString();

            void Collect(string s) => text.Append(s);
        }

        [Fact]
        public void Phase1ABalancesTheNetwork()
        {
            MFireConfig c = Network();
            Assert.True(c.ValidationSuccessful);
            string report = Run1A(c);
            Console.WriteLine(report);
            foreach (Airway a in c.Airways)
            {
                Console.WriteLine($"{a.Number} {a.StartJunction}->{a.EndJunction} T{a.Type} Q={a.FlowRate:0.0} R={a.Resistance:0.000} Tb={a.RoadBegTemperature:0.00} Te={a.RoadEndTemperature:0.00} TE={a.TemperatureExponent:E3} Tavg={a.AverageTemperature:0.00} TbE={a.TemperatureByElevation:0.000}");
            }
            foreach (Junction j in c.Junctions)
            {
                double inflow = c.Airways.Where(a => a.EndJunction == j.Number).Sum(a => a.FlowRate);
                double outflow = c.Airways.Where(a => a.StartJunction == j.Number).Sum(a => a.FlowRate);
                Assert.Equal(inflow, outflow, 3);
            }
        }
    }
}
