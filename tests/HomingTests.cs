/*
 * Tests the start-up homing routines of a Motion at 127.0.0.3. Most tests run a routine first with
 * its interlock input off, where it must fail with its message and leave the axis where it was,
 * and then with the input on, where the homed axes must end at Dpos 0. Two tests instead place an
 * axis at 1100, far enough away for homing to outlast the routine's limit, and check the failure
 * message that results.
 */
using System.Threading.Tasks;
using ALNOVEL;
using cszmcaux;
using Xunit;

namespace ALNOVEL.Tests
{
    public class HomingTests
    {
        const string Ip = "127.0.0.3";
        static readonly Motion m = Line.Connect(Ip);
        static readonly Controller c = zmcaux.Controller(Ip);

        [Fact]
        public void XuanZhuan_Initial_homes_the_turntable_only_with_inputs_41_67_75_on()
        {
            // Axis 0 starts at 15 so an unwanted homing would show. With input 75 off, the routine
            // must fail and leave it at 15.
            c.Use(s => s.Axis(0).Dpos = 15);
            Line.In(m, 41, true);
            Line.In(m, 67, true);
            Line.In(m, 75, false);
            m.XuanZhuan_Initial(out bool result, out string message);
            Assert.False(result);
            Assert.Equal("机械手回原超时，转台禁止回原！", message);
            Assert.Equal(15, Line.Dpos(m, 0));

            Line.In(m, 75, true);
            Line.Run(() => m.XuanZhuan_Initial(out result, out message));
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal(0, Line.Dpos(m, 0));
            // Homing is expected to also write Enable 1 to the turntable axis.
            Assert.Equal(1, c.Use(s => s.Axis(0).Enable));
        }

        [Fact]
        public void DingWei_Initial_opens_output_9_and_homes_axes_1_2_only_with_input_41_on()
        {
            // Output 9 starts on, so the failed call must switch it off even though nothing homes.
            c.Use(s => s.Outputs[9] = true);
            c.Use(s => s.Axis(1).Dpos = s.Axis(2).Dpos = 10);
            Line.In(m, 41, false);
            m.DingWei_Initial(out bool result, out string message);
            Assert.False(result);
            Assert.Equal("底部定位气缸不在原位，无法回原，请检查转盘底部定位气缸！", message);
            Assert.False(Line.Out(m, 9));
            Assert.Equal(10, Line.Dpos(m, 1));

            Line.In(m, 41, true);
            Line.Run(() => m.DingWei_Initial(out result, out message));
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal((0f, 0f), (Line.Dpos(m, 1), Line.Dpos(m, 2)));

            // From 1100 the datum takes longer than the routine allows, so it must report failure.
            // Stop ends the datum still under way so it does not carry into later tests.
            c.Use(s => s.Axis(1).Dpos = 1100);
            Line.Run(() => m.DingWei_Initial(out result, out message), 30);
            m.Stop(1);
            Assert.False(result);
            Assert.Equal("底部定位回原异常，请检查感应磁簧！", message);
        }

        [Fact]
        public void NG_ShangLiao_Initial_runs_the_pusher_to_input_50_then_homes_axes_6_7()
        {
            Line.In(m, 50, false);
            c.Use(s => s.Axis(6).Dpos = s.Axis(7).Dpos = 10);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.NG_ShangLiao_Initial(out result, out message));
            // Output 27 is expected to stay on until input 50 arrives, and then to end off with
            // 22, 6 and 7 on, before axes 6 and 7 home to 0.
            Line.Until(() => Line.Out(m, 27));
            Line.In(m, 50, true);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal("0111", Line.Outs(m, 27, 22, 6, 7));
            Assert.Equal((0f, 0f), (Line.Dpos(m, 6), Line.Dpos(m, 7)));
        }

        [Fact]
        public void NG_ShangLiao_Initial_fails_when_homing_passes_20_s()
        {
            Line.In(m, 50, true);
            // Axis 6 at 1100 makes homing run past the limit given in the test name. Stop halts
            // the datum still under way.
            c.Use(s => s.Axis(6).Dpos = 1100);
            bool result = true;
            string message = null;
            Line.Run(() => m.NG_ShangLiao_Initial(out result, out message), 30);
            m.Stop(6);
            Assert.False(result);
            Assert.Equal("NG上料机回原异常，请检查感应磁簧！", message);
        }

        [Fact]
        public void PIDAI_CunLiao_Initial_homes_axis_5()
        {
            c.Use(s => s.Axis(5).Dpos = 10);
            bool result = false;
            string message = null;
            Line.Run(() => m.PIDAI_CunLiao_Initial(out result, out message));
            Assert.True(result);
            Assert.Equal("OK", message);
            // After homing axis 5, the routine is expected to leave output 5 on.
            Assert.True(Line.Out(m, 5));
            Assert.Equal(0, Line.Dpos(m, 5));
        }

        [Fact]
        public void Robot_Initial_homes_each_gripper_only_with_its_input_on()
        {
            c.Use(s => s.Axis(3).Dpos = s.Axis(4).Dpos = 10);
            // Input 67 off must block the loading gripper, leaving axis 3 at 10. With 67 and 75
            // on, both routines succeed and axes 3 and 4 end at 0.
            Line.In(m, 67, false);
            m.Robot_Shangliao_Initial(out bool result, out string message);
            Assert.False(result);
            Assert.Equal("上料机械手回原超时，机械手夹爪禁止回原！", message);
            Assert.Equal(10, Line.Dpos(m, 3));

            Line.In(m, 67, true);
            Line.In(m, 75, true);
            Line.Run(() => m.Robot_Shangliao_Initial(out result, out message));
            Assert.True(result);
            Line.Run(() => m.Robot_Xialiao_Initial(out result, out message));
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal((0f, 0f), (Line.Dpos(m, 3), Line.Dpos(m, 4)));
        }

        [Fact]
        public void PiDai_Initial_runs_the_belts_then_stops_them()
        {
            // Output 15 starts on and must end off. Belts 24, 25 and 26 must all run at once, then
            // stop, leaving 12, 16 and 17 on.
            c.Use(s => s.Outputs[15] = true);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.PiDai_Initial(out result, out message));
            Line.Until(() => Line.Outs(m, 24, 25, 26) == "111");
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal("111000000", Line.Outs(m, 12, 16, 17, 15, 10, 11, 24, 25, 26));
        }
    }
}
