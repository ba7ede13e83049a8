using System;
using System.Diagnostics;
using System.Threading;

namespace ObvaVo.Actions
{
    /// <summary>
    /// Drives register 0x810 on the board through a fixed value sequence around an external ISP
    /// utility run; each write is logged and followed by a 100 ms pause.
    /// </summary>
    public class SetupSTChip : ScriptAction
    {
        public override string Name { get { return "Setup ST Chip"; } }
        public override string Description { get { return "Setup ST Chip"; } }

        public Actor StChipBoard { get; set; }
        public string ISPUtilityFullPath { get; set; }
        private String localLog = "";
        public SetupSTChip(Actor actor, String ispUtilityFullPath, System.ComponentModel.BackgroundWorker worker) : base(worker)
        {
            StChipBoard = actor;
            ISPUtilityFullPath = ispUtilityFullPath;
        }

        protected override void DoWork()
        {
            // The 3, 2, 3, 1 order runs before the utility starts; localLog carries the text of
            // the latest write into each log entry.
            MicroControllerCommand.SetRegisterValue(StChipBoard.Product, 0x810, 0x03, ref localLog);
            Worker.ReportLog("SetupStChip", LogEntryStatus.Ok, localLog);
            System.Threading.Thread.Sleep(100);

            MicroControllerCommand.SetRegisterValue(StChipBoard.Product, 0x810, 0x02, ref localLog);
            Worker.ReportLog("SetupStChip", LogEntryStatus.Ok, localLog);
            System.Threading.Thread.Sleep(100);

            MicroControllerCommand.SetRegisterValue(StChipBoard.Product, 0x810, 0x03, ref localLog);
            Worker.ReportLog("SetupStChip", LogEntryStatus.Ok, localLog);
            System.Threading.Thread.Sleep(100);

            MicroControllerCommand.SetRegisterValue(StChipBoard.Product, 0x810, 0x01, ref localLog);
            Worker.ReportLog("SetupStChip", LogEntryStatus.Ok, localLog);
            System.Threading.Thread.Sleep(100);

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = ISPUtilityFullPath;
            // Process.Start throws if the path cannot be started, so none of the register writes
            // after the utility run happen.
            Process isp = Process.Start(startInfo);

            // WaitForInputIdle throws for a process without a graphical interface; WaitForExit
            // blocks with no timeout until the utility is closed.
            isp.WaitForInputIdle();
            isp.WaitForExit();

            // The 0 then 5 writes run only after the utility has exited.
            MicroControllerCommand.SetRegisterValue(StChipBoard.Product, 0x810, 0x00, ref localLog);
            Worker.ReportLog("SetupStChip", LogEntryStatus.Ok, localLog);
            System.Threading.Thread.Sleep(100);

            MicroControllerCommand.SetRegisterValue(StChipBoard.Product, 0x810, 0x05, ref localLog);
            Worker.ReportLog("SetupStChip", LogEntryStatus.Ok, localLog);
            System.Threading.Thread.Sleep(100);

            Success = true;
        }
    }
}
