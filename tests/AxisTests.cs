using System.Threading;
using System.Threading.Tasks;
using ALNOVEL;
using cszmcaux;
using Xunit;

namespace ALNOVEL.Tests
{
    public class AxisTests
    {
        const string Ip = "127.0.0.2";
        static readonly Motion m = Line.Connect(Ip);
        static readonly Controller c = zmcaux.Controller(Ip);

        [Fact]
        public void GetMpos_and_Axis_Status_read_the_axis_below_Bus_TotalAxisnum()
        {
            c.Use(s => s.Axis(2).Mpos = 12.5f);
            // 8 is Axis.DriveAlarm; with no datum running, AXISSTATUS returns Status unchanged, so
            // Axis_Status(2) should read 8.
            c.Use(s => s.Axis(2).Status = 8);
            Assert.Equal(12.5f, m.GetMpos(2));
            Assert.Equal(8, m.Axis_Status(2));
            // Clearing the alarm here keeps later reads of axis 2 from seeing it.
            c.Use(s => s.Axis(2).Status = 0);

            // With Bus_TotalAxisnum at 2, axis 2 is no longer below the bus count, and GetMpos is
            // expected to give 0 even though Mpos is still 12.5. EtherCat_Init follows so later
            // tests find the axis counted again.
            c.Use(s => s.Vars["Bus_TotalAxisnum"] = 2);
            Assert.Equal(0, m.GetMpos(2));
            m.EtherCat_Init();
        }

        [Fact]
        public void Clear_Alarm_clears_the_drive_alarm_and_enables_the_axis()
        {
            // The alarm bit is set and the axis is disabled first, so the asserts show both
            // effects of Clear_Alarm: DriveClear's Status &= ~8 turns 8 into 0, and Enable is
            // written as 1.
            c.Use(s => s.Axis(3).Status = 8);
            c.Use(s => s.Axis(3).Enable = 0);
            m.Clear_Alarm(3);
            Assert.Equal(0, m.Axis_Status(3));
            Assert.Equal(1, c.Use(s => s.Axis(3).Enable));
        }

        [Fact]
        public void Set_Speed_Accel_and_Decel_reach_the_axis()
        {
            // Three different values make a swapped setter show up in the tuple compare.
            m.Set_Speed(4, 70);
            m.Set_Speed_Accel(4, 300);
            m.Set_Speed_Decel(4, 400);
            Assert.Equal((70f, 300f, 400f), c.Use(s => (s.Axis(4).Speed, s.Axis(4).Accel, s.Axis(4).Decel)));
        }

        [Fact]
        public void Vmove_runs_until_Stop_and_Pause_holds_it_until_Continue()
        {
            // Dpos starts at 0, so the -1 run makes it fall. Update shifts it by direction × Speed
            // × seconds, for example -1 × 100 × 0.02 s = -2 after 20 ms at the default Speed.
            c.Use(s => s.Axis(3).Dpos = 0);
            m.Vmove(3, -1);
            Line.Until(() => Line.Dpos(m, 3) < -1);
            m.Pause(3);
            float paused = Line.Dpos(m, 3);
            // While Paused, Update returns before shifting, so after 100 ms Dpos must exactly
            // equal the paused reading.
            Thread.Sleep(100);
            Assert.Equal(paused, Line.Dpos(m, 3));
            m.Continue(3);
            Line.Until(() => Line.Dpos(m, 3) < paused - 1);
            // Stop must leave the axis still, as it is with no run direction and no queued legs.
            m.Stop(3);
            float stopped = Line.Dpos(m, 3);
            Thread.Sleep(100);
            Assert.Equal(stopped, Line.Dpos(m, 3));
        }

        [Fact]
        public void Move_and_Move_ABS_end_at_their_position()
        {
            // Move is relative: from 10, a move of 25 targets 35. A finished leg sets Dpos to its
            // target, so exact equality holds.
            c.Use(s => s.Axis(4).Dpos = 10);
            Line.Run(() => m.Move(4, 25));
            Assert.Equal(35, Line.Dpos(m, 4));
            Line.Run(() => m.Move_ABS(4, 5));
            Assert.Equal(5, Line.Dpos(m, 4));
        }

        [Fact]
        public void Home_datums_a_bus_axis_and_only_zeroes_one_before_EtherCat_Init()
        {
            // Starting at 20, the datum runs to 0 at Speed, then creeps -10 because Dpos is not
            // below 0. When the legs run out, Update zeroes Dpos and Mpos.
            c.Use(s => s.Axis(5).Dpos = s.Axis(5).Mpos = 20);
            Task home = Line.Start(() => m.Home(5));
            // 64 is the homing bit that AXISSTATUS adds while the datum runs. Seeing it shows the
            // datum started.
            Line.Until(() => m.Axis_Status(5) == 64);
            Line.Until(() => home.IsCompleted);
            Assert.Equal((0f, 0f), c.Use(s => (s.Axis(5).Dpos, s.Axis(5).Mpos)));

            // A warning bit beside the homing bit.
            c.Use(s => s.Axis(5).Status = 2);
            // With Status 2, the status reads 66 during homing, not 64, and Home must still finish
            // at 0.
            c.Use(s => s.Axis(5).Dpos = 10);
            Line.Run(() => m.Home(5));
            c.Use(s => s.Axis(5).Status = 0);
            Assert.Equal(0, Line.Dpos(m, 5));

            // With no axes counted on the bus, Home is expected to set Dpos and Mpos to 0 without
            // a datum, so Speed stays at 20.
            c.Use(s => s.Vars["Bus_TotalAxisnum"] = 0);
            c.Use(s => s.Axis(5).Dpos = s.Axis(5).Mpos = s.Axis(5).Speed = 20);
            Line.Run(() => m.Home(5));
            Assert.Equal((0f, 0f, 20f), c.Use(s => (s.Axis(5).Dpos, s.Axis(5).Mpos, s.Axis(5).Speed)));
            m.EtherCat_Init();
        }

        [Fact]
        public void Home_Both_homes_two_axes_at_once()
        {
            // Axis 6 starts above 0 and axis 7 below it, so their creep legs go in opposite
            // directions (-10 and +10); both must still end at 0.
            c.Use(s => s.Axis(6).Dpos = s.Axis(6).Mpos = 30);
            c.Use(s => s.Axis(7).Dpos = s.Axis(7).Mpos = -10);
            bool homed = false;
            Line.Run(() => homed = m.Home_Both(6, 7));
            Assert.True(homed);
            Assert.Equal((0f, 0f, 0f, 0f), c.Use(s => (s.Axis(6).Dpos, s.Axis(6).Mpos, s.Axis(7).Dpos, s.Axis(7).Mpos)));
        }
    }
}
