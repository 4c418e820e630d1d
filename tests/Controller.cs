using System.Collections.Generic;
using System.Linq;
using ACS.SPiiPlusNET;
using Cimetrix.CimControlFramework.Configuration;
using Cimetrix.Library;
using TALTALOR.Common.Equipment;
using Xunit;
using AcsAxis = ACS.SPiiPlusNET.Axis;

// The tests share the one simulated controller, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The test's own connection to the simulated controller, and the configuration.</summary>
    static class Controller
    {
        public static readonly Api Acs = Open();

        public static Branch Ws => ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetBranch("ECS.WS");

        public static Api Open()
        {
            var api = new Api();
            api.OpenCommEthernetTCP("127.0.0.1", 701);
            return api;
        }

        public static object Read(string name) => Acs.ReadVariable(name);

        public static int Word(string name) => (int)Acs.ReadVariable(name);

        public static void Write(string name, object value) => Acs.WriteVariable(value, name);

        public static double[] Doubles(string name) => (double[])Acs.ReadVariable(name);

        public static bool Bit(string name, int bit) => (Word(name) >> bit & 1) == 1;

        /// <summary>Puts a controller axis at a position, enabled or not.</summary>
        public static void Place(AcsAxis axis, double position, bool enabled = true)
        {
            Acs.ToPoint(MotionFlags.ACSC_NONE, axis, position);
            if (enabled)
                Acs.Enable(axis);
            else
                Acs.Disable(axis);
        }

        public static List<MotionParam> Points(params (TALTALOR.Common.Equipment.Axis ax, double pos)[] points) => points.Select(p => new MotionParam { Ax = p.ax, Pos = p.pos }).ToList();
    }
}
