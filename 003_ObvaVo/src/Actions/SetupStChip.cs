/*
 * Holds three script actions. SetupSTChip writes a fixed sequence of values to microcontroller
 * register 0x810 before and after a run of an external ISP utility. RunProcessCommand starts a
 * program and can block until it exits. ActionStampSerialNumber picks a serial number by source
 * and writes it either by command or through the EEPROM, depending on the board family.
 * SetupSTChip pauses 100 ms and logs localLog after each register write, and it holds the worker
 * thread until the utility is closed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ObvaVo.Actions
{
    public class SetupSTChip : ScriptAction
    {
        public override string Name { get { return "Setup ST Chip"; } }
        public override string Description { get { return "Setup ST Chip"; } }

        public Actor StChipBoard { get; set; }
        public string ISPUtilityFullPath { get; set; }
        /// <summary>
        /// Passed by ref to all six register writes and logged after each one.
        /// </summary>
        private String localLog = "";
        public SetupSTChip(Actor actor, String ispUtilityFullPath, System.ComponentModel.BackgroundWorker worker) : base(worker)
        {
            StChipBoard = actor;
            ISPUtilityFullPath = ispUtilityFullPath;
        }

        protected override void DoWork()
        {
            // Writes 0x03, 0x02, 0x03 and 0x01 in this order before the utility starts.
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

            // Only FileName is set, so the utility starts without arguments.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = ISPUtilityFullPath;
            Process isp = Process.Start(startInfo);

            // WaitForInputIdle waits until the utility's message loop is idle, then WaitForExit
            // blocks until it is closed. WaitForInputIdle throws InvalidOperationException for a
            // program without a graphical interface.
            isp.WaitForInputIdle();
            isp.WaitForExit();

            // After the utility exits, 0x00 and then 0x05 are written. They are reached only if no
            // earlier step threw, and Success is set last.
            MicroControllerCommand.SetRegisterValue(StChipBoard.Product, 0x810, 0x00, ref localLog);
            Worker.ReportLog("SetupStChip", LogEntryStatus.Ok, localLog);
            System.Threading.Thread.Sleep(100);

            MicroControllerCommand.SetRegisterValue(StChipBoard.Product, 0x810, 0x05, ref localLog);
            Worker.ReportLog("SetupStChip", LogEntryStatus.Ok, localLog);
            System.Threading.Thread.Sleep(100);

            Success = true;
        }
    }

    /// <summary>
    /// Starts a program and, if asked, waits until it is closed.
    /// </summary>
    public class RunProcessCommand : ScriptAction
    {
        public override string Name { get { return "Run Process"; } }
        public override string Description { get { return "Run " + FullPath; } }

        public string FullPath { get; set; }
        public bool WaitUntilClosed { get; set; }

        public RunProcessCommand(string fullPath, bool waitUntilClosed, System.ComponentModel.BackgroundWorker worker) : base(worker)
        {
            FullPath = fullPath;
            WaitUntilClosed = waitUntilClosed;
        }

        protected override void DoWork()
        {
            Worker.ReportLog("RunProcess", LogEntryStatus.Ok, "Starting {0}", FullPath);
            // Process.Start can return null when no new process is started, for example when an
            // existing one handles the file. In that case no wait happens and the action still
            // succeeds.
            Process process = Process.Start(FullPath);
            // With WaitUntilClosed false, the action returns right after the start and the exit
            // code is never read.
            if (WaitUntilClosed && process != null)
            {
                process.WaitForExit();
                Worker.ReportLog("RunProcess", LogEntryStatus.Ok, "{0} closed (exit code {1})", FullPath, process.ExitCode);
            }
            Success = true;
        }
    }

    /// <summary>
    /// Writes a serial number into the device: the override given, the next one of the fabric, or
    /// the one read by the barcode scanner.
    /// </summary>
    public class ActionStampSerialNumber : ScriptAction
    {
        public override string Name { get { return "Stamp Serial Number"; } }
        public override string Description { get { return "Write the serial number into the device"; } }

        public Actor Actor { get; set; }
        public EFabric Fabric { get; set; }
        public ESerialNumberSource Source { get; set; }
        public string ScannedSerialNumber { get; set; }
        /// <summary>
        /// Used for any Source other than Software and CodebarScanner.
        /// </summary>
        public SerialNumber Override { get; set; }

        public ActionStampSerialNumber(Actor actor, EFabric fabric, ESerialNumberSource source, string serialNumber, SerialNumber serialOverride, System.ComponentModel.BackgroundWorker worker) : base(worker)
        {
            Actor = actor;
            Fabric = fabric;
            Source = source;
            ScannedSerialNumber = serialNumber;
            Override = serialOverride;
        }

        protected override void DoWork()
        {
            LandeNex product = Actor.Product;
            if (product == null)
                throw new ScriptActionException(this, "Unable to write the serial number: The device hasn't been found");

            SerialNumber serial;
            // Software asks the view model for the next serial of Fabric, CodebarScanner parses
            // the scanned text, and any other value takes Override.
            switch (Source)
            {
                case ESerialNumberSource.Software:
                    serial = ObvaVo.UI.ViewModel.SerialNumberViewModel.GetNextSerial(Fabric);
                    break;
                case ESerialNumberSource.CodebarScanner:
                    serial = new SerialNumber(ScannedSerialNumber);
                    break;
                default:
                    serial = Override;
                    break;
            }
            // A serial whose Binary is null or not exactly 8 bytes long is rejected before
            // anything is written.
            if (serial.Binary == null || serial.Binary.Count() != 8)
                throw new ScriptActionException(this, string.Format("Invalid serial number: {0}", serial.SerialNumberString));

            Worker.ReportLog("SerialNumber", LogEntryStatus.Ok, "Writing serial number {0}", serial.SerialNumberString);
            // Switch-family boards get the serial as BinaryStr through a command in Write mode.
            // Other boards get the raw 8 bytes through their Eeprom, and the action fails if that
            // is null.
            if (product.IsSwitchFamily)
            {
                SwitchSerialNumberCommand cmd = new SwitchSerialNumberCommand(product, ECommandMode.Write, serial.BinaryStr, true);
                cmd.Compile();
                cmd.Execute();
                Worker.ReportLog("SerialNumber", LogEntryStatus.Ok, cmd.TxtLog);
            }
            else
            {
                if (product.Eeprom == null)
                    throw new ScriptActionException(this, "No eeprom support on this board: unable to write serial number");
                product.Eeprom.WriteSerialNumber(serial.Binary, Worker);
            }
            Worker.ReportProgress(100);
            Success = true;
        }
    }
}
