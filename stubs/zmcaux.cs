// Stand-in for the motion controller's driver (cszmcaux.zmcaux) and for the controller itself, a
// device that is not rebuilt here. It simulates one controller per IP address, with 8 axes, 80
// inputs, 64 outputs and the controller program's user variables, so that every routine of
// Motion runs. It holds only the calls Motion makes; Controller(ip) is the device side, for the
// example and the tests to play the machine's sensors and faults.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace cszmcaux
{
    public static class zmcaux
    {
        // Any nonzero code means the call failed.
        const int Failed = 1;

        static readonly Dictionary<string, Controller> controllers = new Dictionary<string, Controller>();
        static readonly Dictionary<IntPtr, Controller> handles = new Dictionary<IntPtr, Controller>();
        static int lastHandle;

        /// <summary>
        /// The controller at ip: the same one for the life of the process.
        /// </summary>
        public static Controller Controller(string ip)
        {
            string address = IPAddress.Parse(ip).ToString();
            lock (handles)
            {
                if (!controllers.TryGetValue(address, out Controller controller))
                {
                    controllers[address] = controller = new Controller();
                }
                return controller;
            }
        }

        public static int ZAux_OpenEth(string ip, out IntPtr handle)
        {
            handle = IntPtr.Zero;
            if (!IPAddress.TryParse(ip, out IPAddress address))
            {
                return Failed;
            }
            Controller controller = Controller(address.ToString());
            lock (handles)
            {
                handle = ++lastHandle;
                handles.Add(handle, controller);
            }
            return 0;
        }

        public static int ZAux_Close(IntPtr handle)
        {
            lock (handles)
            {
                return handles.Remove(handle) ? 0 : Failed;
            }
        }

        /// <summary>
        /// Runs RUNTASK n,Ecat_Init, the controller program's bus start, which counts the axes on
        /// the bus. The controller knows no other command.
        /// </summary>
        public static int ZAux_Execute(IntPtr handle, string command, StringBuilder response, uint responseLength)
        {
            return Call(handle, c =>
            {
                if (!Regex.IsMatch(command, @"^RUNTASK \d+,Ecat_Init$"))
                {
                    return false;
                }
                c.Vars["Bus_TotalAxisnum"] = cszmcaux.Controller.AxisCount;
                return true;
            });
        }

        public static int ZAux_Direct_GetUserVar(IntPtr handle, string name, ref float value)
        {
            return Read(handle, c => c.Vars.TryGetValue(name, out float found) ? found : null, ref value);
        }

        public static int ZAux_Direct_SetOp(IntPtr handle, int output, uint value)
        {
            return Call(handle, c => Set(c.Outputs, output, value != 0));
        }

        public static int ZAux_Direct_GetIn(IntPtr handle, int input, ref uint value)
        {
            return Read(handle, c => input >= 0 && input < c.Inputs.Length ? (c.Inputs[input] ? 1u : 0u) : null, ref value);
        }

        public static int ZAux_GetModbusIn(IntPtr handle, int first, int last, byte[] values)
        {
            return Call(handle, c => Pack(c.Inputs, first, last, values));
        }

        public static int ZAux_GetModbusOut(IntPtr handle, int first, int last, byte[] values)
        {
            return Call(handle, c => Pack(c.Outputs, first, last, values));
        }

        public static int ZAux_Direct_SetSpeed(IntPtr handle, int axis, float value)
        {
            return OnAxis(handle, axis, a => a.Speed = value);
        }

        public static int ZAux_Direct_SetAccel(IntPtr handle, int axis, float value)
        {
            return OnAxis(handle, axis, a => a.Accel = value);
        }

        public static int ZAux_Direct_SetDecel(IntPtr handle, int axis, float value)
        {
            return OnAxis(handle, axis, a => a.Decel = value);
        }

        public static int ZAux_Direct_SetCreep(IntPtr handle, int axis, float value)
        {
            return OnAxis(handle, axis, a => a.Creep = value);
        }

        public static int ZAux_Direct_SetDpos(IntPtr handle, int axis, float value)
        {
            return OnAxis(handle, axis, a => a.Dpos = value);
        }

        public static int ZAux_Direct_SetMpos(IntPtr handle, int axis, float value)
        {
            return OnAxis(handle, axis, a => a.Mpos = value);
        }

        public static int ZAux_Direct_SetAxisEnable(IntPtr handle, int axis, int value)
        {
            return OnAxis(handle, axis, a => a.Enable = value);
        }

        public static int ZAux_BusCmd_DriveClear(IntPtr handle, uint axis, int mode)
        {
            return OnAxis(handle, (int)axis, a => a.Status &= ~Axis.DriveAlarm);
        }

        public static int ZAux_Direct_GetMpos(IntPtr handle, int axis, ref float value)
        {
            return Read(handle, c => c.Axis(axis)?.Mpos, ref value);
        }

        public static int ZAux_Direct_GetAxisStatus(IntPtr handle, int axis, ref int value)
        {
            return Read(handle, c => c.Axis(axis)?.AxisStatus, ref value);
        }

        /// <summary>
        /// -1 when the axis is idle, 0 while it moves, is paused or homes.
        /// </summary>
        public static int ZAux_Direct_GetIfIdle(IntPtr handle, int axis, ref int value)
        {
            return Read(handle, c => c.Axis(axis) is Axis a ? (a.Idle ? -1 : 0) : null, ref value);
        }

        public static int ZAux_Direct_Single_Move(IntPtr handle, int axis, float distance)
        {
            return OnAxis(handle, axis, a => a.Start(0, false, (a.Dpos + distance, a.Speed)));
        }

        public static int ZAux_Direct_Single_MoveAbs(IntPtr handle, int axis, float position)
        {
            return OnAxis(handle, axis, a => a.Start(0, false, (position, a.Speed)));
        }

        public static int ZAux_Direct_Single_Vmove(IntPtr handle, int axis, int direction)
        {
            return OnAxis(handle, axis, a => a.Start(direction, false));
        }

        /// <summary>
        /// Homes the axis: it travels to 0 at SPEED, then 10 units on at CREEP, and ends at 0.
        /// </summary>
        public static int ZAux_Direct_Single_Datum(IntPtr handle, int axis, int mode)
        {
            return OnAxis(handle, axis, a => a.Start(0, true, (0, a.Speed), (a.Dpos < 0 ? 10 : -10, a.Creep)));
        }

        public static int ZAux_Direct_Single_Cancel(IntPtr handle, int axis, int mode)
        {
            return OnAxis(handle, axis, a => a.Start(0, false));
        }

        public static int ZAux_Direct_MovePause(IntPtr handle, int axis, int mode)
        {
            return OnAxis(handle, axis, a => a.Paused = true);
        }

        public static int ZAux_Direct_MoveResume(IntPtr handle, int axis)
        {
            return OnAxis(handle, axis, a => a.Paused = false);
        }

        /// <summary>
        /// Runs use on the controller behind handle, under its lock. An unknown handle, or a use
        /// that finds its axis, point or name out of range (false), gives a nonzero code.
        /// </summary>
        static int Call(IntPtr handle, Func<Controller, bool> use)
        {
            Controller controller;
            lock (handles)
            {
                handles.TryGetValue(handle, out controller);
            }
            if (controller == null)
            {
                return Failed;
            }
            lock (controller)
            {
                return use(controller) ? 0 : Failed;
            }
        }

        /// <summary>
        /// Sets value to what read finds, or leaves it untouched when read finds nothing (null).
        /// </summary>
        static int Read<T>(IntPtr handle, Func<Controller, T?> read, ref T value) where T : struct
        {
            T? result = null;
            int code = Call(handle, c => (result = read(c)) != null);
            if (code == 0)
            {
                value = result.Value;
            }
            return code;
        }

        static int OnAxis(IntPtr handle, int axis, Action<Axis> use)
        {
            return Call(handle, c =>
            {
                Axis a = c.Axis(axis);
                if (a != null)
                {
                    use(a);
                }
                return a != null;
            });
        }

        static bool Set(bool[] points, int number, bool on)
        {
            if (number < 0 || number >= points.Length)
            {
                return false;
            }
            points[number] = on;
            return true;
        }

        /// <summary>
        /// Packs points first..last eight to a byte, the lowest point in bit 0.
        /// </summary>
        static bool Pack(bool[] points, int first, int last, byte[] values)
        {
            if (first < 0 || first > last || last >= points.Length)
            {
                return false;
            }
            Array.Clear(values, 0, (last - first) / 8 + 1);
            for (int i = first; i <= last; i++)
            {
                if (points[i])
                {
                    values[(i - first) / 8] |= (byte)(1 << (i - first) % 8);
                }
            }
            return true;
        }
    }

    /// <summary>
    /// The simulated controller at one address. Use runs the device side under the same lock as
    /// the driver's calls.
    /// </summary>
    public class Controller
    {
        internal const int AxisCount = 8;

        public readonly bool[] Inputs = new bool[80];
        public readonly bool[] Outputs = new bool[64];
        // BUS_TYPE 0 is EtherCAT; the bus start sets Bus_TotalAxisnum.
        public readonly Dictionary<string, float> Vars = new Dictionary<string, float> { ["BUS_TYPE"] = 0, ["Bus_TotalAxisnum"] = 0 };
        readonly Axis[] axes = Enumerable.Range(0, AxisCount).Select(_ => new Axis()).ToArray();

        public T Use<T>(Func<Controller, T> use)
        {
            lock (this)
            {
                return use(this);
            }
        }

        /// <summary>
        /// The axis as it stands now, or null when there is no such axis.
        /// </summary>
        public Axis Axis(int number)
        {
            if (number < 0 || number >= axes.Length)
            {
                return null;
            }
            axes[number].Update();
            return axes[number];
        }
    }

    /// <summary>
    /// One axis. Its motion is worked out from the time that has passed whenever it is asked.
    /// </summary>
    public class Axis
    {
        internal const int DriveAlarm = 8;
        const int Homing = 64;

        public float Dpos, Mpos, Speed = 100, Accel, Decel, Creep = 10;
        // Status holds the alarm bits; AXISSTATUS adds Homing while a datum runs.
        public int Enable, Status;
        internal bool Paused;
        int direction;
        bool homing;
        readonly Queue<(float Target, float Rate)> legs = new Queue<(float Target, float Rate)>();
        DateTime last = DateTime.UtcNow;

        public int AxisStatus => homing ? Status | Homing : Status;
        public bool Idle => direction == 0 && legs.Count == 0;

        internal void Update()
        {
            DateTime now = DateTime.UtcNow;
            float seconds = (float)(now - last).TotalSeconds;
            last = now;
            if (Paused)
            {
                return;
            }
            Shift(direction * Speed * seconds);
            while (legs.Count > 0)
            {
                (float target, float rate) = legs.Peek();
                float left = target - Dpos;
                if (Math.Abs(left) > rate * seconds)
                {
                    Shift(Math.Sign(left) * rate * seconds);
                    return;
                }
                Mpos += left;
                Dpos = target;
                seconds -= Math.Abs(left) / rate;
                legs.Dequeue();
            }
            if (homing)
            {
                Dpos = Mpos = 0;
                homing = false;
            }
        }

        /// <summary>
        /// Replaces the axis's motion: a run in direction (1 or -1) until cancelled, or legs, each
        /// to its target at its rate. With neither, the axis stops where it is.
        /// </summary>
        internal void Start(int direction, bool homing, params (float Target, float Rate)[] legs)
        {
            this.direction = direction;
            this.homing = homing;
            Paused = false;
            this.legs.Clear();
            foreach ((float Target, float Rate) leg in legs)
            {
                this.legs.Enqueue(leg);
            }
        }

        void Shift(float distance)
        {
            Dpos += distance;
            Mpos += distance;
        }
    }
}
