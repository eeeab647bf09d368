/*
 * Tests the belt routines of a Motion at 127.0.0.5. Each routine runs as a Task so the test can
 * play the sensors through Line.In while the routine waits on them. The test watches outputs
 * switch as the steps progress, then checks result, message and the outputs left afterwards. The
 * expected Outs strings hold one character per listed output, in the order the outputs are listed.
 * The tests share one controller, so each sets the inputs, outputs and axis position it depends
 * on.
 */
using System.Threading.Tasks;
using ALNOVEL;
using cszmcaux;
using Xunit;

namespace ALNOVEL.Tests
{
    public class BeltTests
    {
        const string Ip = "127.0.0.5";
        static readonly Motion m = Line.Connect(Ip);
        static readonly Controller c = zmcaux.Controller(Ip);

        [Fact]
        public void PiDai2_TiQianShangSheng_raises_axis_5_to_450()
        {
            c.Use(s => s.Inputs[49] = false);
            c.Use(s => s.Axis(5).Dpos = 0);
            // At Speed 1000 the move of axis 5 to 450 takes about 0.45 s. A finished leg sets Dpos
            // to exactly its target, so the assert can compare with 450 exactly.
            m.Set_Speed(5, 1000);
            bool result = false;
            string message = null;
            Line.Run(() => m.PiDai2_TiQianShangSheng(out result, out message));
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal(450, Line.Dpos(m, 5));
        }

        [Fact]
        public void PiDai_1_RuLiao_runs_belt_1_until_input_6_or_times_out()
        {
            Line.In(m, 6, false);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.PiDai_1_RuLiao(out result, out message));
            // Output 24 turning on shows belt 1 is running; input 6 then ends the run.
            Line.Until(() => Line.Out(m, 24));
            Line.In(m, 6, true);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal("00001", Line.Outs(m, 10, 11, 13, 24, 12));

            // With input 6 left off, the routine is expected to give up on its own, reporting
            // failure and switching output 24 off.
            Line.In(m, 6, false);
            Line.Run(() => m.PiDai_1_RuLiao(out result, out message), 15);
            Assert.False(result);
            Assert.Equal("皮带1-入料超时", message);
            Assert.False(Line.Out(m, 24));
        }

        [Fact]
        public void PiDai_1_ChuLiao_runs_a_box_out_and_the_next_one_in()
        {
            Line.In(m, 6, true);
            c.Use(s => s.Outputs[24] = s.Outputs[25] = false);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.PiDai_1_ChuLiao(out result, out message));
            // With a box at input 6, the routine is expected to run outputs 24 and 25 with 12 off.
            // It then waits for the box to leave (6 off) and for the next box to arrive (6 on).
            Line.Until(() => Line.Outs(m, 24, 25, 12) == "110");
            Line.In(m, 6, false);
            Line.Until(() => Line.Out(m, 12));
            Line.In(m, 6, true);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("皮带1-完成", message);
            Assert.Equal("0000111", Line.Outs(m, 24, 11, 13, 10, 25, 12, 16));
        }

        [Fact]
        public void PiDai_2_RuLiao_runs_belt_2_until_input_7()
        {
            Line.In(m, 7, false);
            // Outputs 16 and 25 start off, so the final "01" shows the routine stopping 25 and
            // switching 16 on.
            c.Use(s => s.Outputs[16] = s.Outputs[25] = false);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.PiDai_2_RuLiao(out result, out message));
            Line.Until(() => Line.Out(m, 25));
            Line.In(m, 7, true);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal("01", Line.Outs(m, 25, 16));
        }

        [Fact]
        public void PiDai_2_ChuLiao_runs_the_box_off_or_reports_a_jam_after_5_s()
        {
            Line.In(m, 7, true);
            c.Use(s => s.Outputs[26] = false);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.PiDai_2_ChuLiao(out result, out message));
            Line.Until(() => Line.Out(m, 26));
            Line.In(m, 7, false);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal("00", Line.Outs(m, 25, 16));

            // Input 7 stays on this time, so the box never leaves; the routine reports a jam and
            // switches output 25 off.
            Line.In(m, 7, true);
            Line.Run(() => m.PiDai_2_ChuLiao(out result, out message));
            Assert.False(result);
            Assert.Equal("皮带2卡料，请人工处理！", message);
            Assert.False(Line.Out(m, 25));
        }

        [Fact]
        public void PiDai_2_CunLiao_lowers_to_input_49_blows_and_rises_again()
        {
            Line.In(m, 49, false);
            Line.In(m, 23, false);
            c.Use(s => s.Axis(5).Dpos = 0);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.PiDai_2_CunLiao(out result, out message));
            // A Dpos above 5 shows axis 5 has started its move toward input 49. The end of output
            // 15 marks the blow as done, and the rise of more than 1 below the lowest point shows
            // the return has begun.
            Line.Until(() => Line.Dpos(m, 5) > 5);
            Line.In(m, 49, true);
            Line.Until(() => !Line.Out(m, 15));
            float lowest = Line.Dpos(m, 5);
            Line.Until(() => Line.Dpos(m, 5) < lowest - 1);
            Line.In(m, 49, false);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("皮带2存料成功！", message);
            Assert.Equal("1000", Line.Outs(m, 5, 14, 15, 16));
            // Idle requires no run direction and no queued legs, so the routine must leave no
            // motion pending on axis 5.
            Assert.True(c.Use(s => s.Axis(5).Idle));
        }

        [Fact]
        public void PiDai_3_RuLiao_stops_belt_3_at_input_8()
        {
            Line.In(m, 8, false);
            c.Use(s => s.Outputs[17] = false);
            // Output 26 starts on, so the assert shows PiDai_3_RuLiao switching it off once input
            // 8 ends the run.
            c.Use(s => s.Outputs[26] = true);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.PiDai_3_RuLiao(out result, out message));
            Line.Until(() => Line.Out(m, 17));
            Line.In(m, 8, true);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.False(Line.Out(m, 26));
        }

        [Fact]
        public void PiDai_3_CunLiao_fails_when_input_9_stays_on()
        {
            Line.In(m, 9, false);
            c.Use(s => s.Outputs[17] = true);
            c.Use(s => s.Outputs[26] = false);
            bool result = true;
            string message = null;
            Task run = Line.Start(() => m.PiDai_3_CunLiao(out result, out message));
            Line.Until(() => Line.Outs(m, 17, 26) == "01");
            // Input 9 coming on during the store is expected to fail the routine with its sensor
            // message. Every listed output, including the layer cylinders, must end off.
            Line.In(m, 9, true);
            Line.Until(() => run.IsCompleted, 15);
            Assert.False(result);
            Assert.Equal("皮带3 传感器异常，存料失败", message);
            Assert.Equal("000000", Line.Outs(m, 17, 18, 19, 20, 21, 26));
        }

        [Fact]
        public void PiDai_3_TongJinTongChu_runs_one_box_out_and_the_next_in()
        {
            Line.In(m, 8, true);
            c.Use(s => s.Outputs[17] = true);
            c.Use(s => s.Outputs[26] = false);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.PiDai_3_TongJinTongChu(out result, out message));
            // Output 26 on with 17 off is the outgoing step. Input 8 going off, then on again,
            // stands for one box leaving and the next arriving.
            Line.Until(() => Line.Outs(m, 17, 26) == "01");
            Line.In(m, 8, false);
            Line.Until(() => Line.Out(m, 17));
            Line.In(m, 8, true);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal("10", Line.Outs(m, 17, 26));
        }

        [Fact]
        public void PiDai_3_DanDu_CunLiao_cycles_the_layer_cylinders()
        {
            Line.In(m, 9, false);
            // The four layer cylinder outputs start on, and each must be off when the routine
            // ends.
            c.Use(s => s.Outputs[18] = s.Outputs[19] = s.Outputs[20] = s.Outputs[21] = true);
            bool result = false;
            string message = null;
            Line.Run(() => m.PiDai_3_DanDu_CunLiao(out result, out message));
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal("0000", Line.Outs(m, 18, 19, 20, 21));
        }

        [Fact]
        public void QingLiao_sends_axes_5_6_7_to_0_and_runs_the_pusher_to_input_50()
        {
            Line.In(m, 50, false);
            // Axes 5, 6 and 7 start at 20 and must all end at 0. Output 27 on with 22 off is the
            // pusher step, which input 50 ends by switching the two outputs over.
            c.Use(s => s.Axis(5).Dpos = s.Axis(6).Dpos = s.Axis(7).Dpos = 20);
            bool result = false;
            string message = null;
            Task run = Line.Start(() => m.QingLiao(out result, out message));
            Line.Until(() => Line.Outs(m, 27, 22) == "10");
            Line.In(m, 50, true);
            Line.Until(() => Line.Outs(m, 27, 22) == "01");
            // The routine must still be running after the pusher switches, so work remains after
            // input 50.
            Assert.False(run.IsCompleted);
            Line.Until(() => run.IsCompleted);
            Assert.True(result);
            Assert.Equal("OK", message);
            Assert.Equal((0f, 0f, 0f), (Line.Dpos(m, 5), Line.Dpos(m, 6), Line.Dpos(m, 7)));
        }
    }
}
