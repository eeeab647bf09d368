using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ALNOVEL;
using cszmcaux;
using Xunit;

namespace ALNOVEL.Tests
{
    /// <summary>
    /// Helpers shared by the test classes: each class runs one Motion on its own stand-in
    /// controller, and plays the machine's sensors through zmcaux.Controller.
    /// </summary>
    static class Line
    {
        public static Motion Connect(string ip)
        {
            Motion m = new Motion { IP_Address = ip };
            Assert.True(m.Initial_Card());
            m.EtherCat_Init();
            return m;
        }

        // Runs a routine on a thread of its own.
        public static Task Start(Action routine) => Task.Factory.StartNew(routine, TaskCreationOptions.LongRunning);

        // Runs a routine on its own thread and fails when it takes longer than seconds.
        public static void Run(Action routine, double seconds = 10)
        {
            Task task = Start(routine);
            Until(() => task.IsCompleted, seconds);
        }

        // Waits until condition holds, and fails when it doesn't within seconds.
        public static void Until(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(10);
            }
        }

        // Sets an input on the controller and waits until Motion's IO scan has copied it.
        public static void In(Motion m, int input, bool on)
        {
            zmcaux.Controller(m.IP_Address).Use(s => s.Inputs[input] = on);
            Until(() => m.IO_Reselt[input] == on);
        }

        public static bool Out(Motion m, int output) => zmcaux.Controller(m.IP_Address).Use(s => s.Outputs[output]);

        // The outputs as a string of '1' and '0', in the order given.
        public static string Outs(Motion m, params int[] outputs) => string.Concat(outputs.Select(o => Out(m, o) ? '1' : '0'));

        public static float Dpos(Motion m, int axis) => zmcaux.Controller(m.IP_Address).Use(s => s.Axis(axis).Dpos);
    }
}
