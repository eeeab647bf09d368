using System.Linq;
using ALNOVEL;
using cszmcaux;
using Xunit;

namespace ALNOVEL.Tests
{
    public class ConnectionTests
    {
        const string Ip = "127.0.0.1";
        static readonly Motion m = Line.Connect(Ip);
        static readonly Controller c = zmcaux.Controller(Ip);

        [Fact]
        public void Initial_Card_connects_and_scans_inputs_until_Close_Card()
        {
            // Initial_Card is expected to start a scan that copies inputs into IO_Reselt, so input
            // 3 shows up there with no further call; Close_Card must then zero the handle.
            Motion motion = new Motion { IP_Address = Ip };
            Assert.True(motion.Initial_Card());
            Assert.True(motion.g_basflag);
            c.Use(s => s.Inputs[3] = true);
            Line.Until(() => motion.IO_Reselt[3]);
            c.Use(s => s.Inputs[3] = false);
            motion.Close_Card();
            Assert.Equal(0, (int)motion.g_handle);
        }

        [Fact]
        public void Initial_Card_fails_without_BUS_TYPE_or_address()
        {
            // With BUS_TYPE removed, the GetUserVar read of it finds no name and returns a nonzero
            // code, so Initial_Card must fail.
            c.Use(s => s.Vars.Remove("BUS_TYPE"));
            Assert.False(new Motion { IP_Address = Ip }.Initial_Card());
            c.Use(s => s.Vars["BUS_TYPE"] = 0);

            // "no address" fails IPAddress.TryParse in ZAux_OpenEth, which then returns a nonzero
            // code with a zero handle.
            Motion motion = new Motion { IP_Address = "no address" };
            Assert.False(motion.Initial_Card());
            Assert.False(motion.g_basflag);
        }

        [Fact]
        public void EtherCat_Init_brings_the_axes_to_GetMpos()
        {
            // With Bus_TotalAxisnum at 0, GetMpos is expected to give 0 even though axis 1's Mpos
            // is 5. The bus start sets the count to 8, after which 5 is read.
            c.Use(s => s.Vars["Bus_TotalAxisnum"] = 0);
            c.Use(s => s.Axis(1).Mpos = 5);
            Assert.Equal(0, m.GetMpos(1));
            m.EtherCat_Init();
            Assert.Equal(5, m.GetMpos(1));
        }

        [Fact]
        public void GetInput_IO_and_GetOutput_IO_give_point_i_at_character_i()
        {
            // Points 0, 9 and 79 cover the first point, a byte boundary and the last input. Pack
            // puts 9 in bit 1 of byte 1 and 79 in bit 7 of byte 9, and the string must still show
            // each point at its own index.
            c.Use(s => s.Inputs[0] = s.Inputs[9] = s.Inputs[79] = true);
            c.Use(s => s.Outputs[1] = s.Outputs[63] = true);
            Assert.Equal(Points(80, 0, 9, 79), new string(m.GetInput_IO()));
            Assert.Equal(Points(64, 1, 63), new string(m.GetOutput_IO()));
            c.Use(s => s.Inputs[0] = s.Inputs[9] = s.Inputs[79] = false);
            c.Use(s => s.Outputs[1] = s.Outputs[63] = false);
        }

        [Fact]
        public void Set_Output_switches_an_output()
        {
            m.Set_Output(30, 1);
            Assert.True(Line.Out(m, 30));
            m.Set_Output(30, 0);
            Assert.False(Line.Out(m, 30));
        }

        /// <summary>
        /// Builds the expected string: count characters, with '1' at each index listed in on and
        /// '0' elsewhere.
        /// </summary>
        static string Points(int count, params int[] on)
        {
            return new string(Enumerable.Range(0, count).Select(i => on.Contains(i) ? '1' : '0').ToArray());
        }
    }
}
