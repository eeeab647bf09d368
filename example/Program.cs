// Runs the line's start-up routines once against the stand-in controller at 127.0.0.1.
using System;
using System.Threading;
using ALNOVEL;
using cszmcaux;

Motion motion = new Motion { IP_Address = "127.0.0.1" };
Console.WriteLine("Initial_Card: " + motion.Initial_Card());
motion.EtherCat_Init();

motion.IO_Initial(out bool result, out string message);
Print("IO_Initial");
motion.PiDai_Initial(out result, out message);
Print("PiDai_Initial");

// The home sensors of the robots and of the bottom positioning cylinder.
zmcaux.Controller("127.0.0.1").Use(s => s.Inputs[41] = s.Inputs[67] = s.Inputs[75] = true);
SpinWait.SpinUntil(() => motion.IO_Reselt[41] && motion.IO_Reselt[67] && motion.IO_Reselt[75]);
motion.DingWei_Initial(out result, out message);
Print("DingWei_Initial");
motion.XuanZhuan_Initial(out result, out message);
Print("XuanZhuan_Initial");

motion.Move_ABS(1, 20);
Console.WriteLine("GetMpos(1): " + motion.GetMpos(1));
Console.WriteLine("Inputs:  " + new string(motion.GetInput_IO()));
Console.WriteLine("Outputs: " + new string(motion.GetOutput_IO()));
motion.Close_Card();

void Print(string routine) => Console.WriteLine($"{routine}: {result} {message}");
