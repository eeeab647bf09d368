/*
 * Drives a motion controller reached over Ethernet through the zmcaux library, keeping one
 * connection handle that every call passes to the controller. Initial_Card opens the connection,
 * checks the BUS_TYPE user variable and starts Scan_IO, which copies 80 input bits into IO_Reselt
 * about every 10 ms. The machine-step methods then switch outputs, start axis motions and wait on
 * IO_Reselt or on direct input reads, reporting through out Result and message pairs and logging
 * through CLog. Move, Move_ABS, Home and Home_Both block the calling thread until the controller
 * reports the axis idle, and the *_Initial methods build homing sequences from them. Every other
 * method expects Initial_Card to have set g_handle first, and IO_Reselt is shared between the scan
 * task and whichever thread runs a step.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using cszmcaux;
using ZALREVIA_Logo;

namespace ALNOVEL
{
    /// <summary>
    /// Holds the controller connection, the scanned input image and the step sequences; all state
    /// is in public or private fields of one instance, so the scan task and the step methods must
    /// use the same object.
    /// </summary>
    public class Motion
    {
        //连接状态标志
        public bool g_basflag = false;

        //****************进度条参数
        // NG上料机回原成功 : "OK"   NG上料机回原异常 : "NG上料机回原异常，请检查感应磁簧！"
        // 皮带存料回原成功 : "OK"   皮带存料回原异常 : "皮带存料回原异常，请检查感应磁簧！"
        // 机械手夹爪回原正常结束
        // IO信号初始化结束
        // 皮带回原正常结束
        // 下料机械手回原正常结束
        // 底部定位气缸回原正常结束
        // 转台回原正常结束
        public int g_InitStatus = -1;
        //******************************
        public float Bus_type = -1;   //ECAT 总线类型
        /// <summary>
        /// Zero means no open connection. Initial_Card and Close_Card are the only writers here,
        /// and Scan_IO compares its own copy against this field to know when to stop.
        /// </summary>
        public nint g_handle;
        /// <summary>
        /// Must be assigned before Initial_Card, which passes it unchanged to ZAux_OpenEth.
        /// </summary>
        public string  IP_Address;
        /// <summary>
        /// Entry i holds input bit i as decoded by GetInput_IO: 10 bytes times 8 bits gives exactly
        /// these 80 entries. Scan_IO is the only writer, and every entry stays false until the
        /// first scan finishes.
        /// </summary>
        public bool[] IO_Reselt= new bool[80];    //IO位数

        //CLOG日志
        CLog m_cLog = new CLog(@"C:\ALNOVEL\Log\", "Log.Txt");

        /// <summary>
        /// 初始化打开运动控制卡；并开始扫描Input状态机
        /// </summary>
        /// <returns></returns>
        public bool Initial_Card()
        {
            // An open handle is closed first, so a second call reconnects instead of stacking
            // connections; changing g_handle this way also makes the old Scan_IO loop exit at its
            // next check.
            if (g_handle != 0)
            {
                Close_Card();
            }
            //采用ECAT总线控制
            zmcaux.ZAux_OpenEth(IP_Address, out g_handle);
            // 开启IO扫描线程
            if (g_handle != 0)
            {
                // The connection counts as usable only when this user variable read returns 0 and
                // leaves Bus_type at a value other than its -1 starting value.
                string strVarName = "BUS_TYPE";
                int iRet = zmcaux.ZAux_Direct_GetUserVar(g_handle, strVarName, ref Bus_type);
                if (iRet == 0 && Bus_type != -1)
                {
                    // Stays true until the object is discarded, since nothing in this class clears
                    // it.
                    g_basflag = true;
                    // Every successful call starts one Scan_IO loop, which ends when this
                    // connection's handle is closed.
                    Task task = new Task(handle => Scan_IO((nint)handle), g_handle);
                    // The handle is passed as task state instead of being read inside the lambda,
                    // so the loop keeps the value this connection opened with and can detect when
                    // g_handle changes. Start returns at once and nothing here waits on the task.
                    task.Start();
                }
                else
                { 
                    // On this path the handle is still open and nonzero but no scan loop runs and
                    // g_basflag is unchanged; the next Initial_Card call closes it before
                    // reopening.
                    return false;
                }
            }
            // Gives false only when ZAux_OpenEth left the handle at 0; true means the scan loop
            // was started.
            return g_handle != 0;
        }
        /// <summary>
        /// Closes whatever g_handle holds and zeroes it; IO_Reselt keeps the last scanned values
        /// afterwards, since the scan loop just stops writing.
        /// </summary>
        public void Close_Card()
        {
            //断开卡连接
            zmcaux.ZAux_Close(g_handle);
            // Zeroing the handle lets the next Initial_Card see that no connection is open, and
            // ends the Scan_IO loop of this connection.
            g_handle = 0;
        }

        /// <summary>
        /// Sends the command string RUNTASK 1,Ecat_Init to the controller. The 10 KB reply buffer
        /// is allocated but passed with a size argument of 0, and neither the reply nor the return
        /// code is read.
        /// </summary>
        public void EtherCat_Init()
        {
            StringBuilder rec = new StringBuilder(10 * 1024);
            zmcaux.ZAux_Execute(g_handle, "RUNTASK 1,Ecat_Init", rec, 0);
        }

        /// <summary>
        /// 轴报警清零
        /// </summary>
        /// <param name="m_axisnum"></param>     轴号
        ///ZAux_BusCmd_DriveClear、 ZAux_BusCmd_DriveResetEx与ZAux_BusCmd_DriveResetEx2区别
        ///https://www.zmotion.com/FAQ_Detail.html?kid=141
        public void Clear_Alarm(int m_axisnum)
        {
            ///ZAux_BusCmd_DriveClear-----不用等待清报警完成，因此不影响程序运行
            zmcaux.ZAux_BusCmd_DriveClear(g_handle, (uint)m_axisnum, 0);
            // Leaves 50 ms between the drive clear and the enable, so IO_Initial spends at least
            // 400 ms on its eight axes; the axis number is cast to uint for DriveClear, so a
            // negative one wraps to a large value.
            Thread.Sleep(50);
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, m_axisnum, 1);
        }

        /// <summary>
        /// 获取当前位置
        /// </summary>
        /// <param name="m_axisnum"></param>   轴号
        /// <returns></returns>
        public float GetMpos(int m_axisnum)
        {
            // Gives 0 both for an axis that really sits at 0 and for an axis that was not read, so
            // callers cannot tell the two apart from the result.
            float currentPosition = 0;
            float totalAxisnum = 0;
            zmcaux.ZAux_Direct_GetUserVar(g_handle, "Bus_TotalAxisnum", ref totalAxisnum);

            // Axes at or above the controller's Bus_TotalAxisnum are not read. Example: with
            // Bus_TotalAxisnum 8, axes 0 to 7 return their measured position and axis 8 returns 0;
            // if the variable read leaves totalAxisnum at 0, every axis returns 0.
            if (m_axisnum < totalAxisnum)
            {
                zmcaux.ZAux_Direct_GetMpos(g_handle,
                                                    m_axisnum, ref currentPosition);
            }
            return currentPosition;
        }

        /// <summary>
        /// 轴状态
        /// </summary>
        /// <param name="m_axisnum"></param>    轴号
        /// <returns></returns>
        public int Axis_Status(int m_axisnum)
        {
            // Returns the raw status word with no decoding; Home tests bit 64 of this same word. A
            // read that writes nothing leaves the result at 0.
            int Status = 0;
            zmcaux.ZAux_Direct_GetAxisStatus(g_handle, m_axisnum, ref Status);
            return Status;
        }

        /// <summary>
        /// 获取IO 状况，8位IO80个
        /// </summary>
        /// <returns></returns>            IO状态字符串
        public char[] GetInput_IO()
        {
            // Builds an 80-character string of '0' and '1' where position 8*b+k is bit k of byte
            // b, which is the layout Scan_IO copies into IO_Reselt.
            string strIO = "";
            string[] vs_Inputs = new string[10];
            string[] vs_Binary = new string[10];
            Byte[] readData = new Byte[10];

            // Reads the input block starting at 0, with 79 as the second argument, into 10 bytes;
            // the return code is not checked, so a failed read leaves zeros that decode as 80
            // inputs off.
            zmcaux.ZAux_GetModbusIn(g_handle, 0, 79, readData);
            for (int i = 0; i < readData.Length; i++)
            {
                // Convert.ToString with base 2 drops leading zeros, so PadLeft restores a fixed 8
                // characters per byte. Example: 5 becomes "101", then "00000101", which keeps
                // every byte at the same offset.
                vs_Binary[i] = System.Convert.ToString(readData[i], 2).PadLeft(8, '0');
            }
            for (int i = 0; i < 10; i++)
            {
                char[] chars = vs_Binary[i].ToCharArray();
                // Reversing makes the least significant bit come first. Example: "00000101"
                // becomes "10100000", so inputs 0 and 2 of that byte read '1'.
                Array.Reverse(chars);
                vs_Inputs[i] = new string(chars);
            }
            for (int j = 0; j < 10; j++)
            {
                // Joins the ten 8-character pieces in byte order, giving exactly 80 characters.
                strIO += vs_Inputs[j];
            }
            return strIO.ToCharArray();

        }

        /// <summary>
        /// 获取IO 状况，8位IO64个
        /// </summary>
        /// <returns></returns>            IO状态字符串
        public char[] GetOutput_IO()
        {
            // Same decoding as GetInput_IO but over 8 output bytes, giving 64 characters where
            // position 8*b+k is output bit k of byte b.
            string strIO = "";
            string[] vs_Outputs = new string[8];
            string[] vs_Binary = new string[8];
            Byte[] readData = new Byte[8];

            // Reads the output block from 0 with 63 as the second argument; the return code is not
            // checked.
            zmcaux.ZAux_GetModbusOut(g_handle, 0, 63, readData);
            for (int i = 0; i < readData.Length; i++)
            {
                vs_Binary[i] = System.Convert.ToString(readData[i], 2).PadLeft(8, '0');
            }
            for (int i = 0; i < 8; i++)
            {
                char[] chars = vs_Binary[i].ToCharArray();
                Array.Reverse(chars);
                vs_Outputs[i] = new string(chars);
            }
            for (int j = 0; j < 8; j++)
            {
                strIO += vs_Outputs[j];
            }
            return strIO.ToCharArray();

        }

        /// <summary>
        /// 设置输出口
        /// </summary>
        /// <param name="IO_Num"></param>       输出口号
        /// <param name="IO_Result"></param>    输出状态
        public void Set_Output(int IO_Num, uint IO_Result)
        {
            // Writes one output directly with no check of the result; the step methods call
            // ZAux_Direct_SetOp themselves instead of going through this wrapper.
            zmcaux.ZAux_Direct_SetOp(g_handle, IO_Num, IO_Result);
        }

        /// <summary>
        /// 轴停止运动
        /// </summary>
        /// <param name="m_axisnum"></param>   轴号
        public void Stop(int m_axisnum)
        {
            // Sends the cancel with mode 3 and returns without polling for idle, so a caller that
            // needs the axis stopped before the next move must wait on its own, as Move and
            // Move_ABS do after their own commands.
            zmcaux.ZAux_Direct_Single_Cancel(g_handle, m_axisnum, 3);
        }

        /// <summary>
        /// 轴暂停
        /// </summary>
        /// <param name="m_axisnum"></param>   轴号
        public void Pause(int m_axisnum)
        {
            // Pauses the axis's motion with 0 as the mode argument; Continue resumes it.
            zmcaux.ZAux_Direct_MovePause(g_handle, m_axisnum, 0);
        }

        /// <summary>
        /// 轴继续
        /// </summary>
        /// <param name="m_axisnum"></param>    轴号
        public void Continue(int m_axisnum)
        {
            // Resumes motion held by Pause on the same axis.
            zmcaux.ZAux_Direct_MoveResume(g_handle, m_axisnum);
        }
        /// <summary>
        /// 设置轴速度
        /// </summary>
        /// <param name="m_axisnum"></param>    轴号
        /// <param name="Speed"></param>        速度，单位mm
        public void Set_Speed(int m_axisnum, float Speed)
        {
            // Any speed set here is overwritten by Vmove and Home, which write their own speed
            // before moving.
            zmcaux.ZAux_Direct_SetSpeed(g_handle, m_axisnum, Speed);
        }

        /// <summary>
        /// 设置轴加速度
        /// </summary>
        /// <param name="m_axisnum"></param>    轴号
        /// <param name="accel"></param>        加速度， 单位mm/s2
        public void Set_Speed_Accel(int m_axisnum, float accel)
        {
            // Overwritten to 500 by Vmove, Home and Home_Both before they move.
            zmcaux.ZAux_Direct_SetAccel(g_handle, m_axisnum, accel);
        }

        /// <summary>
        /// 设置轴减速度
        /// </summary>
        /// <param name="m_axisnum"></param>    轴号
        /// <param name="decell"></param>       减速度， 单位mm/s2
        public void Set_Speed_Decel(int m_axisnum, float decell)
        {
            // Overwritten to 500 by Vmove, Home and Home_Both before they move.
            zmcaux.ZAux_Direct_SetDecel(g_handle, m_axisnum, decell);
        }

        /// <summary>
        /// 轴持续运动
        /// </summary>
        /// <param name="m_axisnum"></param>    轴号
        /// <param name="idir"></param>         方向
        /// <returns></returns>
        /// 
        public bool Vmove(int m_axisnum,int idir)
        {
            // Every continuous move runs at speed 60 with accel and decel 500, whatever was set
            // before; the callers pass idir as 1 or -1 to pick the direction.
            zmcaux.ZAux_Direct_SetSpeed(g_handle, m_axisnum, 60);
            zmcaux.ZAux_Direct_SetAccel(g_handle, m_axisnum, 500);
            zmcaux.ZAux_Direct_SetDecel(g_handle, m_axisnum, 500);
            // Starts the motion and returns at once; the axis keeps running until Stop or another
            // command, and true is returned whatever the controller answered.
            zmcaux.ZAux_Direct_Single_Vmove(g_handle, m_axisnum, idir);
            return true; 
        }

        /// <summary>
        /// Relative move that blocks until the axis reports idle, polling every 10 ms with no
        /// timeout, so the caller's thread stays here until the controller reports the move
        /// finished.
        /// </summary>
        public bool Move(int m_axisnum, float distance)
        {
            // Only element 1 is used, as the ref target for the idle flag.
            int[] iAxisState = new int[2];

            zmcaux.ZAux_Direct_Single_Move(g_handle, m_axisnum, distance);
            while (true)
            {
                Thread.Sleep(10);
                zmcaux.ZAux_Direct_GetIfIdle(g_handle, m_axisnum, ref iAxisState[1]);
                // Every idle check in this class compares against -1, the value GetIfIdle writes
                // for an idle axis; any other value keeps the loop polling.
                if (iAxisState[1] == -1)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// 轴运动到目标位置
        /// </summary>
        /// <param name="m_axisnum"></param>    轴号
        /// <param name="distance"></param>     距离
        /// <returns></returns>
        /// 
        public bool Move_ABS(int m_axisnum, float distance)
        {
            // Absolute move with the same blocking wait as Move, using element 0 for the idle
            // flag; the result is true on every return.
            int[] iAxisState = new int[2];

            zmcaux.ZAux_Direct_Single_MoveAbs(g_handle, m_axisnum, distance);
            while (true)
            {
                Thread.Sleep(10);
                zmcaux.ZAux_Direct_GetIfIdle(g_handle, m_axisnum, ref iAxisState[0]);
                if (iAxisState[0] == -1)
                {
                    break;
                }
            }
            return true;
        }
        /// <summary>
        /// 电机回原点，适用于完成原点回归后运动的轴
        /// </summary>
        /// <param name="m_axisnum"></param>
        /// <returns></returns>
        public bool Home(int m_axisnum)
        {
            // Home returns true on every path; axes at or above Bus_TotalAxisnum skip the homing
            // motion and only get their positions zeroed. Example: with Bus_TotalAxisnum 5,
            // Home(5) sets DPOS and MPOS of axis 5 to 0 and waits 1 s without moving.
            float totalAxisnum = 0;
            zmcaux.ZAux_Direct_GetUserVar(g_handle, "Bus_TotalAxisnum", ref totalAxisnum);
            //方便测试
            if (m_axisnum < totalAxisnum)
            {
                int[] iAxisState = new int[2];

                // Homing runs at speed 50, accel and decel 500 and creep 20; these replace any
                // values set earlier on the axis.
                zmcaux.ZAux_Direct_SetSpeed(g_handle, m_axisnum, 50);
                zmcaux.ZAux_Direct_SetAccel(g_handle, m_axisnum, 500);
                zmcaux.ZAux_Direct_SetDecel(g_handle, m_axisnum, 500);
                zmcaux.ZAux_Direct_SetCreep(g_handle, m_axisnum, 20);

                // Starts homing with mode 14 and returns at once; the two loops below do the
                // waiting, each polling every 30 ms with no timeout.
                zmcaux.ZAux_Direct_Single_Datum(g_handle, m_axisnum, 14);
                while (true)
                {
                    Thread.Sleep(30);
                    zmcaux.ZAux_Direct_GetAxisStatus(g_handle, m_axisnum, ref iAxisState[0]);
                    zmcaux.ZAux_Direct_GetIfIdle(g_handle, m_axisnum, ref iAxisState[1]);
                    // Waits for the homing bit (64) of the axis status, whatever other bits are
                    // set, or for the axis to be idle when homing ended before this poll.
                    if ((iAxisState[0] & 64) != 0 || iAxisState[1] == -1)
                    {
                        break;
                    }
                }

                // The first loop may end as soon as the homing bit appears while the axis is still
                // moving, so this second wait holds the zeroing back until the axis is idle.
                while (true)
                {
                    Thread.Sleep(30);
                    zmcaux.ZAux_Direct_GetIfIdle(g_handle, m_axisnum, ref iAxisState[1]);
                    if (iAxisState[1] == -1)
                    {
                        break;
                    }
                }
                // The demand position is zeroed before the measured one, with 500 ms after each,
                // so a homed axis spends at least 1 s here.
                zmcaux.ZAux_Direct_SetDpos(g_handle, m_axisnum, 0);
                Thread.Sleep(500);
                zmcaux.ZAux_Direct_SetMpos(g_handle, m_axisnum, 0);
                Thread.Sleep(500);
            }
            else
            {
                // Non-bus axes get the same zeroing and 1 s of waits as homed ones, without any
                // motion.
                zmcaux.ZAux_Direct_SetDpos(g_handle, m_axisnum, 0);
                Thread.Sleep(500);
                zmcaux.ZAux_Direct_SetMpos(g_handle, m_axisnum, 0);
                Thread.Sleep(500);
            }
            return true;
        }
        /// <summary>
        /// 两个轴同时回原,主要用于两个定位电机作伸缩
        /// </summary>
        /// <param name="m_axisnum_1"></param>
        /// <param name="m_axisnum_2"></param>
        /// <returns></returns>
        public bool Home_Both(int m_axisnum_1, int m_axisnum_2)
        {
            // Homes two axes at once with a 20 s limit and returns false on timeout; unlike Home
            // it does not check Bus_TotalAxisnum.
            int[] iAxisState = new int[2];

            //回零轴1
            zmcaux.ZAux_Direct_SetSpeed(g_handle, m_axisnum_1, 50);
            // Both axes get the same speed, accel, decel and creep as Home uses, so they move
            // alike.
            zmcaux.ZAux_Direct_SetAccel(g_handle, m_axisnum_1, 500);
            zmcaux.ZAux_Direct_SetDecel(g_handle, m_axisnum_1, 500);
            zmcaux.ZAux_Direct_SetCreep(g_handle, m_axisnum_1, 20);

            //回零轴2
            zmcaux.ZAux_Direct_SetSpeed(g_handle, m_axisnum_2, 50);
            zmcaux.ZAux_Direct_SetAccel(g_handle, m_axisnum_2, 500);
            zmcaux.ZAux_Direct_SetDecel(g_handle, m_axisnum_2, 500);
            zmcaux.ZAux_Direct_SetCreep(g_handle, m_axisnum_2, 20);

            //两轴同时回零
            zmcaux.ZAux_Direct_Single_Datum(g_handle, m_axisnum_1, 14);
            zmcaux.ZAux_Direct_Single_Datum(g_handle, m_axisnum_2, 14);
            Thread.Sleep(300);
            // The timer starts after the 300 ms pause, so the full budget is about 20.3 s from the
            // homing start, and the first idle poll comes at least 350 ms after it.
            DateTime dateTime = DateTime.Now;
            while (true)
            {
                Thread.Sleep(50);
                zmcaux.ZAux_Direct_GetIfIdle(g_handle, m_axisnum_1, ref iAxisState[0]);
                zmcaux.ZAux_Direct_GetIfIdle(g_handle, m_axisnum_2, ref iAxisState[1]);
                //超过20s为超时
                if (dateTime.AddMilliseconds(19999) < DateTime.Now)
                {
                    // Returns with the axes possibly still moving and their positions not zeroed.
                    // The timeout test runs before the idle test, so a pass that sees both idle
                    // after the limit still gives false.
                    return false;
                }
                // Both axes must read idle in the same poll; one axis finishing early keeps the
                // loop waiting for the other.
                if (iAxisState[0] == -1 && iAxisState[1] == -1)
                {
                    // Both demand positions are zeroed, then after 200 ms both measured positions.
                    zmcaux.ZAux_Direct_SetDpos(g_handle, m_axisnum_1, 0);
                    zmcaux.ZAux_Direct_SetDpos(g_handle, m_axisnum_2, 0);
                    Thread.Sleep(200);
                    zmcaux.ZAux_Direct_SetMpos(g_handle, m_axisnum_1, 0);
                    zmcaux.ZAux_Direct_SetMpos(g_handle, m_axisnum_2, 0);
                    // The two axis numbers are joined with no separator, so Home_Both(1, 2) logs
                    // "12回原成功！" and Home_Both(6, 7) logs "67回原成功！".
                    m_cLog.SendLogMsg(m_axisnum_1.ToString()+ m_axisnum_2.ToString() +"回原成功！");
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// 转台回原
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void XuanZhuan_Initial(out bool Result, out string message)
        {
            // Axis 0 is enabled before the try block, so an exception from this call leaves the
            // method without setting Result or message and propagates to the caller.
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, 0, 1);
            try
            {
                // Uses the non-short-circuit & on three scanned inputs; homing starts only when
                // inputs 41, 67 and 75 are all on, otherwise Result is false and axis 0 does not
                // move.
                if (IO_Reselt[41] & IO_Reselt[67] & IO_Reselt[75])
                {
                    // Home's return value is not read; Result is true whenever the input gate
                    // passes and Home returns without throwing.
                    Home(0);
                    Result = true;
                    message = "OK";
                }
                else
                {
                    Result = false;
                    message = "机械手回原超时，转台禁止回原！";
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                // The finally log is written on every exit, including the refused and exception
                // paths.
                m_cLog.SendLogMsg("转台回原正常结束");
            }
        }

        /// <summary>
        /// 底部定位回原
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void DingWei_Initial(out bool Result, out string message)
        {
            // Axes 1 and 2 are enabled outside the try block, so an exception here propagates
            // without setting the out values.
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, 1, 1);
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, 2, 1);
            try
            {
                // Output 9 is turned off before input 41 is checked, including when the check then
                // refuses to home.
                zmcaux.ZAux_Direct_SetOp(g_handle, 9, 0);   //关闭底部定位夹紧气缸
                // Input 41 from the scan copy gates homing; Home_Both(1, 2) then decides Result.
                if (IO_Reselt[41])
                {
                    // Home_Both gives false when homing passes 20 s.
                    Result = Home_Both(1, 2);
                    message = Result ? "OK" : "底部定位回原异常，请检查感应磁簧！";
                }
                else
                {
                    Result = false;
                    message = "底部定位气缸不在原位，无法回原，请检查转盘底部定位气缸！";
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("底部定位气缸回原正常结束");
            }
        }
        /// <summary>
        /// NG上料机回原
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void NG_ShangLiao_Initial(out bool Result, out string message)
        {
            // Outputs 6, 7 and 22 are turned on and axes 6 and 7 enabled outside the try block, so
            // exceptions from these calls propagate to the caller.
            zmcaux.ZAux_Direct_SetOp(g_handle, 6, 1);     //NG上料机-NG上下料Z轴-A轴上升和下降的电磁阀常闭点
            zmcaux.ZAux_Direct_SetOp(g_handle, 7, 1);     //NG上料机-NG上下料Z轴-A轴上升和下降的电磁阀常闭点
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, 6, 1);
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, 7, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 22, 1);

            // Becomes 1 once the push motor is confirmed at input 50; both branches below set it
            // to 1 on the first pass, so the loop body runs once and then breaks after Home_Both.
            int Initial_State = 0; //推料电机回原标志

            try
            {
                while (true)
                {
                    //在抬起传感器处
                    Thread.Sleep(30);
                    //电机在红色位置，在前方
                    if (IO_Reselt[50] && Initial_State == 0)
                    {
                        m_cLog.SendLogMsg("NG上料机推料电机在前感应处，Initial_State = 1");
                        Initial_State = 1;
                    }
                    else if (!IO_Reselt[50] && Initial_State == 0)
                    {
                        // Output 27 drives the push motor until scanned input 50 turns on, checked
                        // every 10 ms with no timeout, then is turned off.
                        zmcaux.ZAux_Direct_SetOp(g_handle, 27, 1);
                        //直到电机到位
                        while (!IO_Reselt[50])
                        {
                            Thread.Sleep(10);
                        }
                        zmcaux.ZAux_Direct_SetOp(g_handle, 27, 0);
                        m_cLog.SendLogMsg("NG上料机推料电机已经移动至前感应处，Initial_State = 1");
                        Initial_State = 1;
                    }

                    if (Initial_State == 1)
                    {
                        // Axes 6 and 7 are homed together only after input 50 is on; a Home_Both
                        // timeout gives Result false.
                        if (Home_Both(6, 7))
                        {
                            m_cLog.SendLogMsg("NG上料机回原成功");
                            Result = true;
                            message = "OK";
                        }
                        else
                        {
                            m_cLog.SendLogMsg("NG上料机回原异常");
                            Result = false;
                            message = "NG上料机回原异常，请检查感应磁簧！";
                        }
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("NG上料机回原正常结束");
            }
        }


        /// <summary>
        /// 皮带存料回原
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        /// 
        public void PIDAI_CunLiao_Initial(out bool Result, out string message)
        {
            // Output 5 is turned on and axis 5 enabled outside the try block.
            zmcaux.ZAux_Direct_SetOp(g_handle, 5, 1);
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, 5, 1);

            try
            {
                // The loop breaks at the end of its first pass, so Home(5) runs once after a 100
                // ms pause; because Home returns true on every path, Result is true unless an
                // exception is thrown.
                while (true)
                {
                    Thread.Sleep(100);
                    if (Home(5))
                    {
                        m_cLog.SendLogMsg("皮带存料-回原成功");
                        Result = true;
                        message = "OK";
                    }
                    else
                    {
                        m_cLog.SendLogMsg("皮带存料回原异常");
                        Result = false;
                        message = "皮带存料回原异常，请检查感应磁簧！";
                    }
                    break;
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带存料回原正常结束");
            }
        }
        /// <summary>
        /// 上料机械手夹爪回原
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        /// 
        public void Robot_Shangliao_Initial(out bool Result, out string message)
        {
            // Axis 3 is enabled outside the try block; homing needs scanned input 67, and Home's
            // result is not read.
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, 3, 1);
            try
            {
                if (IO_Reselt[67])
                {
                    Home(3);
                    Result = true;
                    message = "OK";
                }
                else
                {
                    Result = false;
                    message = "上料机械手回原超时，机械手夹爪禁止回原！";
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("机械手夹爪回原正常结束");
            }
        }

        /// <summary>
        /// Same shape as Robot_Shangliao_Initial but for axis 4, gated on scanned input 75; the
        /// enable sits outside the try block.
        /// </summary>
        public void Robot_Xialiao_Initial(out bool Result, out string message)
        {
            zmcaux.ZAux_Direct_SetAxisEnable(g_handle, 4, 1);
            try
            {
                if (IO_Reselt[75])
                {
                    // Result is true whenever input 75 was on and Home returns without throwing.
                    Home(4);
                    Result = true;
                    message = "OK";
                }
                else
                {
                    Result = false;
                    message = "下料机械手回原超时，机械手夹爪禁止回原！";
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("下料机械手夹爪回原正常结束");
            }
        }

        /// <summary>
        /// IO信号归位
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void IO_Initial(out bool Result, out string message)
        {
            // Clears drive alarms and turns off a range of outputs; Result is false only if one of
            // these calls throws.
            try
            {
                // Clears alarms on axes 0 to 7.
                for (int i = 0; i < 8; i++)
                {
                    Clear_Alarm(i);
                }
                //电机报警清零，IO状态清零
                for (int i = 8; i < 63; i++)
                {
                    // Outputs 8 through 62 are turned off, 55 in all; outputs 0 to 7 and output 63
                    // keep their state.
                    zmcaux.ZAux_Direct_SetOp(g_handle, i, 0);
                }
                m_cLog.SendLogMsg("IO清零，调速电机全部停止");
                Result = true;
                message = "OK";
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("IO信号初始化结束");
            }
        }

        /// <summary>
        /// 皮带回原
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_Initial(out bool Result, out string message)
        {
            // The first pass moves from state 0 to 1 without reading any input and the same pass
            // runs the whole sequence and breaks, so the outer loop body runs once.
            int Initial_State = 0;
            try
            {
                while (true)
                {
                    Thread.Sleep(30);
                    if (Initial_State == 0)
                    {
                        m_cLog.SendLogMsg("升降皮带气缸在下位，Initial_State = 1");
                        Initial_State = 1;
                    }

                    if (Initial_State == 1)
                    {
                        // Sets outputs 12, 16 and 17 on and 15 off, then turns on 10 after 300 ms,
                        // 11 after another 500 ms and outputs 24, 25 and 26 after 300 ms more.
                        zmcaux.ZAux_Direct_SetOp(g_handle, 12, 1);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 15, 0);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 16, 1);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 17, 1);

                        Thread.Sleep(300);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 10, 1);

                        Thread.Sleep(500);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 11, 1);

                        Thread.Sleep(300);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 24, 1);  //皮带空转2s

                        zmcaux.ZAux_Direct_SetOp(g_handle, 25, 1);  //皮带空转2s

                        zmcaux.ZAux_Direct_SetOp(g_handle, 26, 1);  //皮带空转2s

                        // The three belt outputs run for at least 2 s, checked every 50 ms, then
                        // go off; 11 and then 10 follow 300 ms apart, while 12, 16 and 17 stay on
                        // after the method returns.
                        DateTime dateTime = DateTime.Now;
                        while (true)
                        {
                            Thread.Sleep(50);
                            if (dateTime.AddMilliseconds(2000) < DateTime.Now)
                            {
                                m_cLog.SendLogMsg("皮带空转2秒");
                                zmcaux.ZAux_Direct_SetOp(g_handle, 24, 0);
                                zmcaux.ZAux_Direct_SetOp(g_handle, 25, 0);
                                zmcaux.ZAux_Direct_SetOp(g_handle, 26, 0);
                                Thread.Sleep(300);
                                zmcaux.ZAux_Direct_SetOp(g_handle, 11, 0);
                                Thread.Sleep(300);
                                zmcaux.ZAux_Direct_SetOp(g_handle, 10, 0);
                                break;
                            }
                        }
                        m_cLog.SendLogMsg("皮带复位成功");
                        Result = true;
                        message = "OK";
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带回原正常结束");
            }
        }

        /// <summary>
        /// NG上料机上料
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void NG_XiaLiaoJi_ShangLiao(out bool Result, out string message)
        {
            // Inputs 53 and 55 are read directly from the controller in the loop instead of from
            // IO_Reselt, so the stop decision does not wait for the scan.
            uint sensor_DingWei = 0;
            uint sensor_Blow = 0;
            bool isMove = false;
            zmcaux.ZAux_Direct_SetOp(g_handle, 6, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 7, 1);
            try
            {
                // When input 53 is already on at the start, axis 7 backs off 30 units with a
                // blocking relative move before the search begins.
                if (IO_Reselt[53])
                {
                    Thread.Sleep(10);
                    Move(7, -30);
                    Thread.Sleep(200);
                }
                // The first Vmove leaves isMove false, so if the first poll sees both sensors off,
                // Vmove is issued again with the same settings.
                Vmove(7, 1);
                while (true)
                {
                    Thread.Sleep(10);
                    zmcaux.ZAux_Direct_GetIn(g_handle, 53, ref sensor_DingWei);
                    zmcaux.ZAux_Direct_GetIn(g_handle, 55, ref sensor_Blow);
                    // Three cases: 53 on and 55 off stops and finishes; both on stops, backs off
                    // 30 and clears isMove; both off while not moving restarts upward motion. 53
                    // off and 55 on matches no case and the loop keeps polling with no timeout.
                    if (sensor_DingWei == 1 && sensor_Blow == 0)
                    {
                        Stop(7);
                        break;
                    }
                    else if (sensor_DingWei == 1 && sensor_Blow == 1)   //两个传感器同时触发，触发过多
                    {
                        // Example trace: an overshoot reads 53=1, 55=1, so the axis stops and
                        // backs off 30; the next poll reads 0, 0 and restarts Vmove; a later poll
                        // reading 1, 0 stops it and ends the loop.
                        Stop(7);
                        Thread.Sleep(100);
                        Move(7, -30);
                        Thread.Sleep(100);
                        isMove = false;
                    }
                    else if (sensor_DingWei == 0 && sensor_Blow == 0 && !isMove)
                    {
                        isMove = true;
                        Vmove(7, 1);
                    }
                }
                // Waits 200 ms after the final Stop before reporting success.
                Thread.Sleep(200);
                Result = true;
                message = "OK";
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("NG上料机-上料结束");
            }
        }

        /// <summary>
        /// NG下料机换料
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void NG_XiaLiaoJi_HuanLiao(out bool Result, out string message)
        {
            // Outputs 6, 7 and 22 are set on outside the try block; 22 is turned off later only
            // while output 27 runs.
            zmcaux.ZAux_Direct_SetOp(g_handle, 6, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 7, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 22, 1);

            uint sensor_DingWei = 0;
            uint sensor_Blow = 0;
            try
            {
                // When scanned input 51 is already on, the gripper extension is skipped; otherwise
                // output 28 stays on until a direct read of input 51 gives 1, polled every 10 ms
                // with no timeout.
                if (IO_Reselt[51])
                {

                }
                else
                {
                    //夹爪伸出
                    zmcaux.ZAux_Direct_SetOp(g_handle, 28, 1);
                    while (true)
                    {
                        Thread.Sleep(10);
                        zmcaux.ZAux_Direct_GetIn(g_handle, 51, ref sensor_DingWei);
                        if (sensor_DingWei == 1)
                        {
                            //电机夹紧
                            zmcaux.ZAux_Direct_SetOp(g_handle, 28, 0);
                            break;
                        }
                    }
                }
                // Both branches then back axis 7 off 30 units and wait for it to be idle.
                Move(7, -30);  //为下第一盒料做准备

                zmcaux.ZAux_Direct_SetOp(g_handle, 22, 0);
                // Output 27 runs, with 22 off, until a direct read of input 50 into sensor_Blow
                // gives 1; then 27 goes off and 22 comes back on.
                zmcaux.ZAux_Direct_SetOp(g_handle, 27, 1);
                while (true)
                {
                    Thread.Sleep(10);
                    zmcaux.ZAux_Direct_GetIn(g_handle, 50, ref sensor_Blow);
                    if (sensor_Blow == 1)
                    {
                        //电机夹紧
                        zmcaux.ZAux_Direct_SetOp(g_handle, 27, 0);
                        break;
                    }
                }
                zmcaux.ZAux_Direct_SetOp(g_handle, 22, 1);
                Result = true;
                message = "OK";
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("NG下料机换料结束");
            }
        }

        /// <summary>
        /// NG下料机下料
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void NG_XiaLiaoJi_XiaoLiao(out bool Result, out string message)
        {
            // Outputs 6, 7 and 22 are set on outside the try block.
            zmcaux.ZAux_Direct_SetOp(g_handle, 6, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 7, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 22, 1);
            uint sensor_DingWei = 0;
            uint sensor_Blow = 0;
            try
            {
                // When scanned input 52 is already on, the upward search is skipped; otherwise
                // axis 6 runs up until either the direct read or the scanned copy of input 52 is
                // on.
                if (IO_Reselt[52])
                {
                }
                else
                {
                    Vmove(6, 1);
                    while (true)
                    {
                        Thread.Sleep(10);
                        zmcaux.ZAux_Direct_GetIn(g_handle, 52, ref sensor_DingWei);
                        if (sensor_DingWei == 1 || IO_Reselt[52])
                        {
                            //电机停止运动
                            Stop(6);
                            break;
                        }
                    }
                }
                // Axis 6 then moves 40 units further with a blocking relative move and waits 100
                // ms before output 28 is switched.
                Move(6, 40);
                Thread.Sleep(100);
                // Output 28 stays on until a direct read of input 51 gives 1, then goes off.
                zmcaux.ZAux_Direct_SetOp(g_handle, 28, 1);
                while (true)
                {
                    Thread.Sleep(10);
                    zmcaux.ZAux_Direct_GetIn(g_handle, 51, ref sensor_DingWei);
                    if (sensor_DingWei == 1)
                    {
                        //电机夹紧
                        zmcaux.ZAux_Direct_SetOp(g_handle, 28, 0);
                        break;
                    }
                }
                //等待夹料气缸松开，再前进直至松料
                Vmove(6, -1);
                while (true)
                {
                    Thread.Sleep(10);
                    zmcaux.ZAux_Direct_GetIn(g_handle, 28, ref sensor_Blow);
                    if (!IO_Reselt[52] || sensor_Blow == 0)
                    {
                        //电机停止运动
                        Stop(6);
                        break;
                    }
                }
                Result = true;
                message = "OK";
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("NG下料机下料结束");
            }
        }

        /// <summary>
        /// NG下料机-提前上升
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void NG_XiaLiaoJi_TiQianShangSheng(out bool Result, out string message)
        {
            // Outputs 6 and 7 are set on outside the try block.
            zmcaux.ZAux_Direct_SetOp(g_handle, 6, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 7, 1);

            int A_State = 0;
            int B_State = 0;

            uint sensor_XiaLiao = 0;
            uint sensor_ShangLiao = 0;
            try
            {
                //提前上升到高位
                zmcaux.ZAux_Direct_Single_MoveAbs(g_handle, 6, 369);
                zmcaux.ZAux_Direct_Single_MoveAbs(g_handle, 7, 395);   //下料盒提前上升一点距离

                while (true)
                {
                    Thread.Sleep(10);
                    //获得当前的A轴运行位置
                    zmcaux.ZAux_Direct_GetIfIdle(g_handle, 6, ref A_State);
                    zmcaux.ZAux_Direct_GetIfIdle(g_handle, 7, ref B_State);
                    zmcaux.ZAux_Direct_GetIn(g_handle, 52, ref sensor_XiaLiao);
                    zmcaux.ZAux_Direct_GetIn(g_handle, 53, ref sensor_ShangLiao);
                    // Stop is sent to axis 6 on every 10 ms poll while input 52 is on or the axis
                    // is idle, and to axis 7 likewise for input 53; a stopped axis keeps the loop
                    // running until the exit condition below is met.
                    if (sensor_XiaLiao == 1 || A_State == -1)
                    {
                        //电机停止运动
                        Stop(6);
                    }
                    if (sensor_ShangLiao == 1 || B_State == -1)
                    {
                        Stop(7);
                    }
                    // && binds tighter than ||, so the loop exits when both sensors are on, or
                    // when both axes are idle. Stop is sent to axes 6 and 7 again at exit.
                    if (sensor_XiaLiao == 1 && sensor_ShangLiao == 1 || A_State == -1 && B_State == -1)
                    {
                        Stop(6);
                        Stop(7);
                        break;
                    }
                }
                // Result is true on every exit from the loop; only an exception gives false.
                Result = true;
                message = "OK";
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("NG下料机-提前上升结束");
            }
        }

        /// <summary>
        /// 提前上升皮带
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai2_TiQianShangSheng(out bool Result, out string message)
        {
            // Has no try block, so any exception from the controller calls reaches the caller
            // without setting the out values.
            int A_State = 0;
            uint sensor_XiaLiao = 0;
            //提前上升到高位-----皮带5
            zmcaux.ZAux_Direct_Single_MoveAbs(g_handle, 5, 450);   //下料盒提前上升一点距离

            while (true)
            {
                Thread.Sleep(10);
                //获得当前的A轴运行位置
                zmcaux.ZAux_Direct_GetIfIdle(g_handle, 5, ref A_State);
                // Axis 5 heads for absolute 450 and is stopped as soon as input 49 reads 1 or the
                // axis is idle; both cases end the loop and give Result true.
                zmcaux.ZAux_Direct_GetIn(g_handle, 49, ref sensor_XiaLiao);
                if (sensor_XiaLiao == 1 || A_State == -1)
                {
                    //电机停止运动
                    Stop(5);
                    break;
                }
            }
            Result = true;
            message = "OK";
        }

        /// <summary>
        /// 皮带1入料
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_1_RuLiao(out bool Result, out string message)
        {
            // Output 13 is turned on, then 10 after 300 ms, 11 after 400 ms and 12 at once, then
            // belt output 24 after 400 ms more.
            try
            {
                //打开光电传感器
                zmcaux.ZAux_Direct_SetOp(g_handle, 13, 1);
                Thread.Sleep(300);
                //皮带压力阀打开
                zmcaux.ZAux_Direct_SetOp(g_handle, 10, 1);
                Thread.Sleep(400);
                zmcaux.ZAux_Direct_SetOp(g_handle, 11, 1);
                //打开皮带压力阀
                zmcaux.ZAux_Direct_SetOp(g_handle, 12, 1);
                Thread.Sleep(400);
                //打开皮带
                zmcaux.ZAux_Direct_SetOp(g_handle, 24, 1);
                // This loop has no Sleep, so it polls IO_Reselt[6] continuously on the caller's
                // thread until the input turns on or the time limit passes.
                DateTime dateTime = DateTime.Now;
                while (true)
                {
                    //超过10s为超时
                    if (dateTime.AddMilliseconds(9999) < DateTime.Now)
                    {
                        // After about 10 s with input 6 still off, only output 24 is turned off;
                        // outputs 10, 11, 12 and 13 stay on, and the return still runs the finally
                        // block, which logs the completion line.
                        if (!IO_Reselt[6])
                        {
                            zmcaux.ZAux_Direct_SetOp(g_handle, 24, 0);
                            m_cLog.SendLogMsg("皮带1-入料超时");
                            Result = false;
                            message = "皮带1-入料超时";
                            return;
                        }
                    }
                    //等待料盒到达皮带1后产生信号
                    if (IO_Reselt[6])
                    {
                        // On arrival, 11 goes off, then 24 and 13 after 400 ms, then 10 after 300
                        // ms; output 12 is left on.
                        zmcaux.ZAux_Direct_SetOp(g_handle, 11, 0);
                        Thread.Sleep(400);
                        //关闭皮带
                        zmcaux.ZAux_Direct_SetOp(g_handle, 24, 0);
                        //关闭光电传感器
                        zmcaux.ZAux_Direct_SetOp(g_handle, 13, 0);
                        //关闭皮带压力阀
                        Thread.Sleep(300);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 10, 0);
                        Result = true;
                        message = "OK";
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带1-入料完成");
            }
        }
        /// <summary>
        /// 皮带1出料
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_1_ChuLiao(out bool Result, out string message)
        {
            // Output 13 is turned on, then 10 after 200 ms, 11 after 400 ms, output 12 off after
            // another 400 ms, then outputs 24, 25 and 16 on together.
            try
            {
                //打开光电传感器
                zmcaux.ZAux_Direct_SetOp(g_handle, 13, 1);
                Thread.Sleep(200);
                //皮带压力阀和压紧沿向下
                zmcaux.ZAux_Direct_SetOp(g_handle, 10, 1);
                Thread.Sleep(400);
                zmcaux.ZAux_Direct_SetOp(g_handle, 11, 1);
                Thread.Sleep(400);
                zmcaux.ZAux_Direct_SetOp(g_handle, 12, 0);
                //打开皮带
                zmcaux.ZAux_Direct_SetOp(g_handle, 24, 1);
                zmcaux.ZAux_Direct_SetOp(g_handle, 25, 1);
                zmcaux.ZAux_Direct_SetOp(g_handle, 16, 1);
                DateTime dateTime = DateTime.Now;
                while (true)
                {
                    Thread.Sleep(10);
                    // The timeout applies only while input 6 is still on after about 10 s; it
                    // turns off 24 and 25 and returns false with the other outputs as set above.
                    if (dateTime.AddMilliseconds(9999) < DateTime.Now && IO_Reselt[6])
                    {
                        zmcaux.ZAux_Direct_SetOp(g_handle, 24, 0);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 25, 0);
                        m_cLog.SendLogMsg("皮带1-出料超时");
                        Result = false;
                        message = "皮带1-出料超时";
                        return;
                    }

                    //等待料盒离开皮带1
                    if (!IO_Reselt[6])
                    {
                        //升降皮带--上升
                        zmcaux.ZAux_Direct_SetOp(g_handle, 25, 1);
                        // When input 6 drops, output 12 is set back on and output 25, already on,
                        // is written on again.
                        zmcaux.ZAux_Direct_SetOp(g_handle, 12, 1);
                        break;
                    }
                }
                // Waits, without a Sleep or a time limit, for input 6 to turn on again, then shuts
                // down 24, 11, 13 and 10 in that order; output 25 stays on.
                while (true)
                {
                    if (IO_Reselt[6])
                    {
                        Thread.Sleep(300);
                        //PD1后一盒料到位
                        zmcaux.ZAux_Direct_SetOp(g_handle, 24, 0);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 11, 0);
                        //关闭光电传感器
                        zmcaux.ZAux_Direct_SetOp(g_handle, 13, 0);
                        Thread.Sleep(400);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 10, 0);
                        Result = true;
                        // The success message is "皮带1-完成" rather than the "OK" used by the other
                        // steps, so a caller comparing against "OK" sees a different text here.
                        message = "皮带1-完成";
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带1-出料完成");
            }
        }
        /// <summary>
        /// 皮带2入料
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_2_RuLiao(out bool Result, out string message)
        {
            try
            {
                // Outputs 25 and 16 are set on; output 25 is written on again on every 50 ms pass
                // of the loop, while 16 stays on after the method returns.
                zmcaux.ZAux_Direct_SetOp(g_handle, 25, 1);   //松开之前，先起皮带传动
                zmcaux.ZAux_Direct_SetOp(g_handle, 16, 1);
                DateTime dateTime = DateTime.Now;
                while (true)
                {
                    Thread.Sleep(50);
                    zmcaux.ZAux_Direct_SetOp(g_handle, 25, 1);
                    //超时处理
                    if (dateTime.AddMilliseconds(9999) < DateTime.Now && !IO_Reselt[7])
                    {
                        zmcaux.ZAux_Direct_SetOp(g_handle, 25, 0);
                        m_cLog.SendLogMsg("皮带2-入料超时");
                        Result = false;
                        message = "皮带2-入料超时";
                        return;
                    }
                    //等待料盒到达皮带2后产生信号
                    if (IO_Reselt[7])
                    {
                        // After input 7 turns on, the belt runs 200 ms more before output 25 goes
                        // off.
                        Thread.Sleep(200);

                        zmcaux.ZAux_Direct_SetOp(g_handle, 25, 0);
                        Result = true;
                        message = "OK";
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带2-入料完成");
            }

        }

        /// <summary>
        /// 皮带2出料
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_2_ChuLiao(out bool Result, out string message)
        {
            // Has no try block. Output 16 is turned off, outputs 25 and 26 on, and 16 is written
            // off again on every 10 ms pass.
            zmcaux.ZAux_Direct_SetOp(g_handle, 16, 0);
            zmcaux.ZAux_Direct_SetOp(g_handle, 25, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 26, 1);
            DateTime dateTime = DateTime.Now;
            while (true)
            {
                Thread.Sleep(10);
                zmcaux.ZAux_Direct_SetOp(g_handle, 16, 0);
                // Two time windows are measured from the start: after 5 s with input 7 still on,
                // output 25 goes off and false is returned with 26 left on; after 1 s with input 7
                // off, the loop moves on. Example: if input 7 drops at 0.4 s, the loop still waits
                // until 1 s; if it drops at 3 s, the loop moves on at 3 s.
                if (dateTime.AddMilliseconds(5000) < DateTime.Now && IO_Reselt[7])
                {
                    zmcaux.ZAux_Direct_SetOp(g_handle, 25, 0);
                    Result = false;
                    message = "皮带2卡料，请人工处理！";
                    return;
                }

                if (dateTime.AddMilliseconds(1000) < DateTime.Now && !IO_Reselt[7])
                {
                    break;
                }
            }
            // The first loop ends only with input 7 off, so this loop normally succeeds on its
            // first poll; if input 7 is on again, it waits with no time limit. Output 26 stays on
            // after success.
            while (true)
            {
                Thread.Sleep(10);
                //等待料盒离开光电传感器
                if (!IO_Reselt[7])
                {
                    Thread.Sleep(300);
                    zmcaux.ZAux_Direct_SetOp(g_handle, 25, 0);
                    Result = true;
                    message = "OK";
                    return;
                }
            }
        }

        /// <summary>
        /// 皮带2存料一层
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_2_CunLiao(out bool Result, out string message)
        {
            // Outputs 5, 15 and 16 are set on and held 300 ms before the try block, so exceptions
            // from these calls propagate to the caller.
            zmcaux.ZAux_Direct_SetOp(g_handle, 5, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 15, 1);
            zmcaux.ZAux_Direct_SetOp(g_handle, 16, 1);
            Thread.Sleep(300);
            try
            {
                // When input 49 is already on, output 14 is pulsed for 300 ms and outputs 15 and
                // 16 stay on; on the other path axis 5 first runs up until input 49, and 15 and 16
                // go off after the pulse.
                if (IO_Reselt[49])
                {
                    zmcaux.ZAux_Direct_SetOp(g_handle, 14, 1);
                    Thread.Sleep(300);
                    zmcaux.ZAux_Direct_SetOp(g_handle, 14, 0); //本处不补锁定电磁阀
                }
                else
                {
                    Vmove(5, 1);
                    while (true)
                    {
                        Thread.Sleep(10);
                        if (IO_Reselt[49])
                        {
                            Stop(5);
                            break;
                        }
                    }
                    //电机运动到位后，马上启动吹气和锁定电磁阀
                    zmcaux.ZAux_Direct_SetOp(g_handle, 14, 1);
                    Thread.Sleep(300);
                    zmcaux.ZAux_Direct_SetOp(g_handle, 14, 0); //本处不补锁定电磁阀
                    zmcaux.ZAux_Direct_SetOp(g_handle, 15, 0);
                    zmcaux.ZAux_Direct_SetOp(g_handle, 16, 0);

                }
                //设置向上为负
                Vmove(5, -1);
                // Axis 5 runs in the negative direction until scanned input 49 drops or input 23
                // turns on, with no time limit; Result is true whenever this loop exits.
                while (true)
                {
                    Thread.Sleep(10);
                    if (!IO_Reselt[49] || IO_Reselt[23])
                    {
                        Stop(5);
                        break;
                    }
                }
                Result = true;
                message = "皮带2存料成功！";
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("下料机提前上升");
            }
        }

        /// <summary>
        /// 皮带3入料
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_3_RuLiao(out bool Result, out string message)
        {
            // Output 17 is set on, then the step waits with no time limit for scanned input 8,
            // adds 300 ms and turns off output 26, which PiDai_2_ChuLiao leaves on.
            try
            {
                zmcaux.ZAux_Direct_SetOp(g_handle, 17, 1);
                while (true)
                {
                    Thread.Sleep(10);
                    if (IO_Reselt[8])
                    {
                        Thread.Sleep(300);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 26, 0);
                        Result = true;
                        message = "OK";
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带3-入料完成");
            }
        }

        /// <summary>
        /// 皮带3存料一层
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_3_CunLiao(out bool Result, out string message)
        {
            // Output 17 goes off and belt output 26 on; after input 9 turns on the belt runs 500
            // ms more before it stops.
            try
            {
                zmcaux.ZAux_Direct_SetOp(g_handle, 17, 0);
                zmcaux.ZAux_Direct_SetOp(g_handle, 26, 1);
                while (true)
                {
                    Thread.Sleep(50);
                    if (IO_Reselt[9])
                    {
                        Thread.Sleep(500);
                        //PD3检测料盒到达后，皮带马达关闭
                        zmcaux.ZAux_Direct_SetOp(g_handle, 26, 0);
                        break;
                    }
                }
                // A fixed 4 s wait follows, then an eight-step output sequence over 18, 19, 20 and
                // 21 with 300 ms between steps, about 2.1 s, ending with all four outputs off.
                Thread.Sleep(4000);
                //pd3检测到料盒后，层料气缸缩回
                zmcaux.ZAux_Direct_SetOp(g_handle, 19, 1);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 20, 1);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 18, 1);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 21, 1);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 18, 0);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 20, 0);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 21, 0);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 19, 0);
                // Success needs scanned input 9 off right after the sequence; the check is made
                // with no wait after the last output change, so it sees the scan copy from just
                // before.
                if (!IO_Reselt[9])
                {
                    Result = true;
                    message = "OK";
                }
                else
                {
                    Result = false;
                    message = "皮带3 传感器异常，存料失败";
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带3-存料完成");
            }

        }

        /// <summary>
        /// 皮带3第一次入料同第二次
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_3_TongJinTongChu(out bool Result, out string message)
        {
            try
            {
                // Output 17 goes off and belt output 26 on; once scanned input 8 is off, output 17
                // is set back on. If input 8 is already off at the start, the first loop ends on
                // its first pass.
                zmcaux.ZAux_Direct_SetOp(g_handle, 17, 0);
                //如果传感器感应，就直接启动皮带
                zmcaux.ZAux_Direct_SetOp(g_handle, 26, 1);
                while (true)
                {
                    Thread.Sleep(50);
                    //启动皮带后，料盒离开PD3传感器
                    if (!IO_Reselt[8])
                    {
                        zmcaux.ZAux_Direct_SetOp(g_handle, 17, 1);
                        break;
                    }
                }
                // Then waits, with no time limit, for input 8 to turn on again and runs the belt
                // 600 ms more before output 26 goes off.
                while (true)
                {
                    Thread.Sleep(10);
                    if (IO_Reselt[8])
                    {
                        Thread.Sleep(600);
                        zmcaux.ZAux_Direct_SetOp(g_handle, 26, 0);
                        Result = true;
                        message = "OK";
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带3-存料完成");
            }

        }
        /// <summary>
        /// 皮带3独立存料，主要是皮带3-皮带1联动，皮带2空闲
        /// </summary>
        /// <param name="Result"></param>
        /// <param name="message"></param>
        public void PiDai_3_DanDu_CunLiao(out bool Result, out string message)
        {
            try
            {
                //顶升
                zmcaux.ZAux_Direct_SetOp(g_handle, 19, 1);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 20, 1);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 18, 1);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 21, 1);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 18, 0);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 20, 0);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 21, 0);
                Thread.Sleep(300);
                zmcaux.ZAux_Direct_SetOp(g_handle, 19, 0);
                // As in PiDai_3_CunLiao, Result depends only on scanned input 9 being off after
                // the sequence.
                if (!IO_Reselt[9])
                {
                    Result = true;
                    message = "OK";
                }
                else
                {
                    Result = false;
                    message = "皮带3 传感器异常，存料失败";
                }
            }
            catch (System.Exception ex)
            {
                Result = false;
                message = ex.ToString();
            }
            finally
            {
                m_cLog.SendLogMsg("皮带3-存料完成");
            }
        }

        public void QingLiao(out bool Result, out string message)
        {
            // Has no try block. Axes 5, 6 and 7 are sent toward absolute 0 without waiting, and
            // may still be moving when the method returns.
            zmcaux.ZAux_Direct_Single_MoveAbs(g_handle,
                                    5,
                                    0);
            zmcaux.ZAux_Direct_Single_MoveAbs(g_handle,
                                    6,
                                    0);
            zmcaux.ZAux_Direct_Single_MoveAbs(g_handle,
                                    7,
                                    0);
            zmcaux.ZAux_Direct_SetOp(g_handle, 22, 0);
            // Output 27 runs with 22 off; once input 50 is seen, 27 goes off and 22 on, and
            // nothing turns 27 back on if input 50 drops again.
            zmcaux.ZAux_Direct_SetOp(g_handle, 27, 1);
            DateTime dateTime = DateTime.Now;
            while (true)
            {
                Thread.Sleep(10);
                if (IO_Reselt[50])
                {
                    zmcaux.ZAux_Direct_SetOp(g_handle, 27, 0);
                    zmcaux.ZAux_Direct_SetOp(g_handle, 22, 1);
                }
                // The loop always lasts about 4 s whatever input 50 does, then leaves 27 off and
                // 22 on; Result is true on every return.
                if (dateTime.AddMilliseconds(4000) < DateTime.Now)
                {
                    zmcaux.ZAux_Direct_SetOp(g_handle, 27, 0);
                    zmcaux.ZAux_Direct_SetOp(g_handle, 22, 1);
                    break;
                }
            }
            Result = true;
            message = "OK";
        }
        /// <summary>
        /// Runs on the task started by Initial_Card until handle is closed. Every IO_Reselt check
        /// in this class reads this copy, so an input can be up to one poll cycle (10 ms plus the
        /// read time) older than the controller's value.
        /// </summary>
        private void Scan_IO(nint handle)
        {
            // The loop ends when Close_Card zeroes g_handle or Initial_Card opens a new handle; if
            // a reopen returns the same numeric handle, the old loop keeps running alongside the
            // new one.
            while (handle == g_handle)
            {
                //轮询IO值，将IO值对应的结果赋值给IO状态集
                Thread.Sleep(10);    //降低CPU占用
                // GetInput_IO reads through the field g_handle, not the handle parameter, so the
                // read uses whichever connection is current.
                char[] vc_IO = GetInput_IO();

                // Entries are written one by one, so a step reading IO_Reselt during a scan can
                // see some bits from this pass and some from the previous one.
                for (int i = 0; i < vc_IO.Length; i++)
                {
                    // Any character other than '1' is stored as false.
                    if (vc_IO[i] == '1')
                    {
                        IO_Reselt[i] = true;
                    }
                    else
                    {
                        IO_Reselt[i] = false;
                    }
                }
            }
        }

    }
}
