/*
 * Checks that IO_Initial on a connected Motion reports OK, clears the status of axes 6 and 7,
 * leaves axis 6 enabled, switches outputs 8 and 62 off, and writes its two closing messages as the
 * last lines of the log file.
 */
using System.IO;
using ALNOVEL;
using cszmcaux;
using Xunit;

namespace ALNOVEL.Tests
{
    // Every Motion logs to the same file, so this class runs alone, after the others.
    [CollectionDefinition(nameof(LogTests), DisableParallelization = true)]
    [Collection(nameof(LogTests))]
    public class LogTests
    {
        const string Ip = "127.0.0.6";

        [Fact]
        public void IO_Initial_clears_alarms_and_outputs_and_logs_its_end()
        {
            Motion m = Line.Connect(Ip);
            Controller c = zmcaux.Controller(Ip);
            // Status 8 is seeded on both axes first, so reading 0 afterwards shows IO_Initial
            // cleared it.
            c.Use(s => s.Axis(6).Status = s.Axis(7).Status = 8);
            m.Set_Output(8, 1);
            m.Set_Output(62, 1);

            m.IO_Initial(out bool result, out string message);

            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal(0, m.Axis_Status(6));
            Assert.Equal(0, m.Axis_Status(7));
            Assert.Equal(1, c.Use(s => s.Axis(6).Enable));
            Assert.False(Line.Out(m, 8));
            Assert.False(Line.Out(m, 62));
            // Indexing from the end with ^2 and ^1 only works if nothing else logs after
            // IO_Initial.
            string[] log = File.ReadAllLines(Path.Combine(@"C:\ALNOVEL\Log\", "Log.Txt"));
            Assert.EndsWith("IO清零，调速电机全部停止", log[^2]);
            Assert.EndsWith("IO信号初始化结束", log[^1]);
        }
    }
}
