using System.Threading.Tasks;
using ALNOVEL;
using cszmcaux;
using Xunit;

namespace ALNOVEL.Tests
{
    public class NgTests
    {
        const string Ip = "127.0.0.4";
        static readonly Motion m = Line.Connect(Ip);
        static readonly Controller c = zmcaux.Controller(Ip);

        [Fact]
        public void NG_XiaLiaoJi_ShangLiao_stops_axis_7_at_input_53_and_backs_off_when_55_is_on()
        {
            Line.In(m, 53, false);
            Line.In(m, 55, false);
            c.Use(s => s.Axis(7).Dpos = 0);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.NG_XiaLiaoJi_ShangLiao(out result, out message));
            // The value of over is where axis 7 stood when the sensors came on; the routine must
            // then reverse, and end 15 to 30 units below that point.
            Line.Until(() => Line.Dpos(m, 7) > 5);
            float over = Line.Dpos(m, 7);
            // Both inputs are set together, so input 55 is already on when input 53 stops the
            // axis.
            c.Use(s => s.Inputs[53] = s.Inputs[55] = true);
            Line.Until(() => Line.Dpos(m, 7) < over - 1);
            c.Use(s => s.Inputs[55] = false);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.InRange(Line.Dpos(m, 7), over - 30, over - 15);
        }

        [Fact]
        public void NG_XiaLiaoJi_HuanLiao_closes_the_gripper_backs_off_and_runs_the_pusher()
        {
            Line.In(m, 51, false);
            c.Use(s => s.Inputs[50] = false);
            // Starting axis 7 at 100 and expecting exactly 70 at the end means the routine backs
            // the axis off by 30 units.
            c.Use(s => s.Axis(7).Dpos = 100);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.NG_XiaLiaoJi_HuanLiao(out result, out message));
            // Output 28 comes on first, input 51 lets the routine go on to output 27 while 22
            // stays off, and input 50 lets it finish with only 22 on.
            Line.Until(() => Line.Out(m, 28));
            c.Use(s => s.Inputs[51] = true);
            Line.Until(() => Line.Out(m, 27));
            Assert.Equal("0", Line.Outs(m, 22));
            c.Use(s => s.Inputs[50] = true);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal("001", Line.Outs(m, 28, 27, 22));
            Assert.Equal(70, Line.Dpos(m, 7));
        }

        [Fact]
        public void NG_XiaLiaoJi_XiaoLiao_lowers_axis_6_to_input_52_and_back()
        {
            Line.In(m, 52, false);
            c.Use(s => s.Inputs[51] = false);
            c.Use(s => s.Inputs[28] = true);
            c.Use(s => s.Axis(6).Dpos = 0);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.NG_XiaLiaoJi_XiaoLiao(out result, out message));
            Line.Until(() => Line.Dpos(m, 6) > 5);
            float sensed = Line.Dpos(m, 6);
            Line.In(m, 52, true);
            Line.Until(() => Line.Out(m, 28));
            float clamped = Line.Dpos(m, 6);
            // Axis 6 must travel 40 to 55 units past the point where input 52 appeared before
            // output 28 comes on.
            Assert.InRange(clamped - sensed, 40, 55);
            c.Use(s => s.Inputs[51] = true);
            Line.Until(() => Line.Dpos(m, 6) < clamped - 1);
            Line.In(m, 52, false);
            Line.Until(() => run.IsCompleted);
            // Input 28 is held on for the whole run and only switched off once the routine has
            // ended.
            c.Use(s => s.Inputs[28] = false);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.False(Line.Out(m, 28));
            Assert.True(c.Use(s => s.Axis(6).Idle));
        }

        [Fact]
        public void NG_XiaLiaoJi_TiQianShangSheng_stops_each_axis_at_its_sensor()
        {
            c.Use(s => s.Inputs[52] = s.Inputs[53] = false);
            c.Use(s => s.Axis(6).Dpos = s.Axis(7).Dpos = 0);
            // Axis 3 is set moving beforehand; it must still be moving afterwards, and is stopped
            // at the end so it does not keep running into other facts.
            m.Vmove(3, 1);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.NG_XiaLiaoJi_TiQianShangSheng(out result, out message));
            Line.Until(() => Line.Dpos(m, 6) > 5);
            c.Use(s => s.Inputs[52] = true);
            Line.Until(() => c.Use(s => s.Axis(6).Idle));
            // Axis 7 keeps moving after axis 6 has stopped, so each axis halts only on its own
            // sensor.
            Assert.False(c.Use(s => s.Axis(7).Idle));
            c.Use(s => s.Inputs[53] = true);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.True(c.Use(s => s.Axis(7).Idle));
            Assert.True(Line.Dpos(m, 6) < 369 && Line.Dpos(m, 7) < 395);
            Assert.False(c.Use(s => s.Axis(3).Idle));
            m.Stop(3);
        }
    }
}
