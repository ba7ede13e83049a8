/*
 * Sends switch commands over an interchangeable connection and pairs each answer with the command
 * that asked for it, using two background workers and two queues. SendCommand writes a command's
 * text (for the USB connection it only queues it) and puts it on the pending queue. The listener
 * worker either moves pending commands across directly (virtual and USB connections) or reads raw
 * characters, splitting them into answers for the oldest pending command and unsolicited '!'…'<'
 * messages; both kinds go on the received queue. The commands worker drains that queue, parses or
 * simulates each command, raises the result events and signals the command's Done event. A
 * SetConnection overload must run before StartWorkers, and a stuck queue or a failed write ends in
 * EmergencyDisconnect, which stops the workers and drops the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Net;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Collections;
using Microsoft.Win32;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using ObvaVo.Switch;
using System.Net.Sockets;
namespace ObvaVo.Switch //created for TesterGUI
{

    public class SwitchCommandsManager
    {
        /// <summary>
        /// Owning manager. The listener reaches through it for its progress handler, the "matrix"
        /// permission and the USB report call, so it must be set before StartWorkers.
        /// </summary>
        public MultiSwitchManager Msm;

        /// <summary>
        /// errors is the number of commands that timed out or finished without Success, as counted
        /// by SendCommands.
        /// </summary>
        public delegate void AllCommandsSendDelegate(SwitchCommand[] commands, int errors);
        /// <summary>
        /// Un notificateur pour traiter les failles de comm avec le port
        /// </summary>
        public delegate void CommErrorDelegate(SwitchCommand command, System.Exception e);
        public delegate void CommandDelegate(SwitchCommand command);
        public delegate void CommandParsingErrorDelegate(SwitchCommand command, System.Exception e);
        public delegate void LostCommandReceivedDelegate(string lostCommand);
        public delegate void UnexpectedCommandReceivedDelegate(SwitchCommand command);
        /// <summary>
        /// The commands worker raises UnexpectedCommandReceived, CommandParsingError, CommandFailed
        /// and CommandSuccess, and the listener raises LostCommandReceived, so handlers run off the
        /// caller's thread. CommError is raised both from the workers and from the thread calling
        /// SendCommand.
        /// </summary>
        public event UnexpectedCommandReceivedDelegate UnexpectedCommandReceived;
        public event LostCommandReceivedDelegate LostCommandReceived;
        public event CommandParsingErrorDelegate CommandParsingError;
        public event CommandDelegate CommandFailed;
        public event CommandDelegate CommandSuccess;
        public event CommErrorDelegate CommError;
        public bool ConnectionLost { get; set; }
        #region Constructor
        /// <summary>
        /// AcceptCommands starts true, so commands are accepted before the listener has seen any
        /// incoming data.
        /// </summary>
        public SwitchCommandsManager(MultiSwitchManager msm)
        {
            Msm = msm;
            this.AcceptCommands = true;
        }
        #endregion
        #region de/inistialisating connection
        /// <summary>
        /// Each SetConnection overload replaces this without closing the previous connection. It is
        /// null until one is called, and null again after ResetConnection or EmergencyDisconnect.
        /// </summary>
        public ICommPort Connection { get; private set; }
        public void SetConnection(SerialPort port)
        {
            Connection = new SerialCommandsManager(port);
        }
        public void SetConnection(IPEndPoint endPoint)
        {
            Connection = new TcpIpCommandsManager(endPoint);
        }
        public void SetConnection(LandeNex product)
        {
            //EthernetThermal. We already create a TcpIpCommandsManager when provisionning this product
            Connection = product.SwitchComm;
        }
        /// <summary>
        /// Registers a simulated switch under the connection's serial number; the commands worker
        /// looks it up there to answer commands. Calling this again for the same serial number
        /// replaces the simulated state.
        /// </summary>
        public void SetConnection(VirtualConnection connection)
        {
            Connection = connection;
            this.VirtualSwitches[connection.SerialNumber] = new VirtualSwitch(connection.SerialNumber, connection.FrameSize);
        }
        public void ResetConnection()
        {
            this.Connection = null;
        }
        #endregion
        #region List of commands pending (state machine)
        /// <summary>
        /// Commands already written and waiting for an answer, oldest first. Answers are matched
        /// strictly in this order, so a command that gets no answer shifts every later pairing.
        /// SendCommand enqueues under this lock and the listener dequeues under it.
        /// </summary>
        protected Queue<SwitchCommand> PendingCommandQueue = new Queue<SwitchCommand>();//protected

        /// <summary>
        /// Answered commands and unsolicited messages that are waiting for the commands worker. The
        /// listener, PushUnexpected and ReSynch use it under its lock.
        /// </summary>
        protected Queue<SwitchCommand> ReceivedCommandQueue = new Queue<SwitchCommand>();//protected
        public List<string> CommandsLog = new List<string>();

        Dictionary<string, VirtualSwitch> VirtualSwitches = new Dictionary<string, VirtualSwitch>();
        #endregion



        #region Serial communication
        private BackgroundWorker ListenerWorker;
        private BackgroundWorker CommandsWorker;
        /// <summary>
        /// Does nothing without a connection. It opens the connection if needed, starts both
        /// workers and sets AcceptCommands again, so this also revives a manager that stopped
        /// accepting commands after the queue watchdog fired.
        /// </summary>
        public void StartWorkers()
        {
            if (this.Connection != null)
            {
                if (!this.Connection.IsOpen)
                {
                    this.Connection.Open();
                }
                this.StartListenerWorker();
                this.StartCommandsWorker();
                this.AcceptCommands = true;
            }
        }

        /// <summary>
        /// Cleared when more than 40 commands are pending and no data arrives. Set again whenever
        /// data is read or the workers are started. While it is false, SendCommand, PushUnexpected,
        /// SendCommandAndWait and SendCommands report through CommError and drop the command.
        /// </summary>
        bool AcceptCommands { get; set; }

        protected void StartListenerWorker()
        {   //lance un blackgroundworker dans un thread, ne bloque pas MainEntryWindow
            ListenerWorker = new BackgroundWorker();
            ListenerWorker.WorkerReportsProgress = true;
            ListenerWorker.WorkerSupportsCancellation = true;
            ListenerWorker.ProgressChanged += new ProgressChangedEventHandler(Msm.Mvm.DefaultProgressChanged);
            ListenerWorker.DoWork +=
                             (object s, DoWorkEventArgs arg) =>//lamba expression
                             {
                                 // Parser state kept across reads, so a message split over several
                                 // ReadExisting calls is put back together. FoundKeyword means an
                                 // unsolicited message is being collected in UnexpectedAnswer;
                                 // FoundPrompt means a command answer is being collected in
                                 // RequestAnswer.
                                 bool FoundKeyword = false;
                                 bool FoundPrompt = false;
                                 StringBuilder RequestAnswer = new StringBuilder();
                                 StringBuilder UnexpectedAnswer = new StringBuilder();
                                 try
                                 {
                                     while (!ListenerWorker.CancellationPending)
                                     {
                                         // Virtual connection: nothing goes over a wire. Each
                                         // pending command is time-stamped and moved to the
                                         // received queue, and the commands worker then simulates
                                         // its answer. The loop polls every 100 ms.
                                         if (Connection is VirtualConnection)
                                         {
                                             if (PendingCommandQueue.Count() > 0)
                                             {
                                                 SwitchCommand curCommand = null;
                                                 lock (PendingCommandQueue)
                                                 {
                                                     curCommand = PendingCommandQueue.Dequeue();
                                                 }
                                                 if (curCommand != null)
                                                 {
                                                     curCommand.TimeReceived = DateTime.Now;
                                                     lock (ReceivedCommandQueue)
                                                     {
                                                         ReceivedCommandQueue.Enqueue(curCommand);
                                                     }
                                                 }
                                             }
                                             Thread.Sleep(100);
                                         }
                                         else if (Connection is GenericUsbComm)
                                         {
                                             if (PendingCommandQueue.Count() > 0)
                                             {
                                                 // Waits for the shared "matrix" permission so USB
                                                 // reports do not overlap with other holders of it,
                                                 // and releases it in the finally block even when the
                                                 // report throws. Such an exception is not caught
                                                 // here: it reaches the outer catch and ends the
                                                 // listener.
                                                 Msm.Mvm.Vvm.Vlcp.WaitForPermission(ListenerWorker, "matrix");
                                                 SwitchCommand curCommand = null;
                                                 try
                                                 {
                                                     lock (PendingCommandQueue)
                                                     {
                                                         curCommand = PendingCommandQueue.Dequeue();
                                                     }
                                                     GenericUsbComm gUc = Connection as GenericUsbComm;
                                                     // A blocking exchange with a 5000 ms timeout. Line
                                                     // feeds are removed from the answer, the same as the
                                                     // character parser below does, before it is stored
                                                     // as InputText.
                                                     string out1 = Msm.SendSwitchReport(gUc.Product, curCommand.OutputText, false, 5000);
                                                     out1 = out1.Replace("\n", "");
                                                     curCommand.TimeReceived = DateTime.Now;
                                                     curCommand.InputText = out1;
                                                 }
                                                 finally
                                                 {
                                                     Msm.Mvm.Vvm.Vlcp.ReleasePermission();
                                                 }
                                                 if (curCommand != null)
                                                 {
                                                     lock (ReceivedCommandQueue)
                                                     {
                                                         ReceivedCommandQueue.Enqueue(curCommand);
                                                     }
                                                 }
                                             }
                                             Thread.Sleep(10);
                                         }
                                         else
                                         {
                                             // Stream connections: a closed port throws, which
                                             // ends the listener through the outer catch after it
                                             // tries to reopen the connection.
                                             if (!Connection.IsOpen)
                                             {
                                                 throw new SerialException(String.Format("{0} is not opened", (this.Connection).ToString()));
                                             }
                                             else if (Connection.Available == 0)
                                             {
                                                 Thread.Sleep(10);
                                                 // Queue watchdog, checked only while no bytes are
                                                 // available. Above 20 pending commands it warns and
                                                 // pauses 2 s. Above 40 it clears the queue, rejects
                                                 // new commands and disconnects. For example, 25
                                                 // pending gives a warning and a 2 s pause on each
                                                 // pass; 41 pending disconnects.
                                                 if (PendingCommandQueue.Count() > 40)
                                                 {
                                                     if (CommError != null)
                                                     {
                                                         CommError(null, new SwitchException(String.Format("Abnormal commands queue size {0}: Connection lost", PendingCommandQueue.Count())));
                                                     }
                                                     PendingCommandQueue.Clear();
                                                     this.AcceptCommands = false;
                                                     //Didn't get any Answer => Disconnect
                                                     EmergencyDisconnect(null);
                                                 }
                                                 else if (PendingCommandQueue.Count() > 20)
                                                 {
                                                     if (CommError != null)
                                                     {
                                                         CommError(null, new SwitchException(String.Format("Abnormal commands queue size {0}: Suspecting connection lost", PendingCommandQueue.Count())));
                                                     }
                                                     Thread.Sleep(2000);
                                                 }
                                             }
                                             else
                                             {
                                                 // Any incoming data shows the switch is alive, so
                                                 // commands are accepted again.
                                                 this.AcceptCommands = true;
                                                 string str = "";
                                                 try
                                                 {
                                                     // If the read fails, the error is reported and the
                                                     // connection is reopened, or restarted if reopening
                                                     // fails. str then stays empty, so this pass only
                                                     // sleeps.
                                                     str = Connection.ReadExisting();
                                                 }
                                                 catch (Exception e)
                                                 {
                                                     if (CommError != null)
                                                     {
                                                         CommError(null, e);
                                                     }
                                                     if (!Connection.IsOpen)
                                                     {
                                                         try
                                                         {
                                                             Connection.Open();
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             if (CommError != null)
                                                             {
                                                                 CommError(null, ex);
                                                             }
                                                             try
                                                             {
                                                                 Connection.Restart();
                                                             }
                                                             catch
                                                             { }
                                                         }
                                                     }
                                                 }
                                                 if (str.Count() == 0)
                                                 {
                                                     Thread.Sleep(10);
                                                 }
                                                 else
                                                 {
                                                     foreach (char c in str)
                                                     {
                                                         if (ListenerWorker.CancellationPending)
                                                         {
                                                             break;
                                                         }
                                                         // Line feeds are dropped everywhere, so answers are
                                                         // collected and compared without them.
                                                         if (c == '\n')//ignores '/n'
                                                         {
                                                             continue;
                                                         }
                                                         // The first character of a message decides its kind:
                                                         // '!' starts an unsolicited message and any other
                                                         // character starts a command answer. For example,
                                                         // "!X<" goes to the factory below, while "R…" is
                                                         // collected until IsMessageComplete accepts it.
                                                         if (FoundKeyword)
                                                         {
                                                             UnexpectedAnswer.Append(c);
                                                         }
                                                         else if (FoundPrompt)
                                                         {
                                                             RequestAnswer.Append(c);
                                                         }
                                                         else
                                                         {
                                                             if (c == '!')
                                                             {
                                                                 FoundKeyword = true;
                                                                 UnexpectedAnswer.Append(c);
                                                             }
                                                             else
                                                             {
                                                                 FoundPrompt = true;
                                                                 RequestAnswer.Append(c);
                                                             }
                                                         }
                                                         if ((!FoundKeyword) && (!FoundPrompt))
                                                         {
                                                             Thread.Sleep(10);
                                                         }
                                                         else if (FoundKeyword && (c == '<'))
                                                         {
                                                             lock (ReceivedCommandQueue)
                                                             {
                                                                 ReceivedCommandQueue.Enqueue(UnexpectedCommandFactory.Create(UnexpectedAnswer.ToString()));
                                                             }
                                                             UnexpectedAnswer.Clear();
                                                             FoundKeyword = false;
                                                         }
                                                         else if (FoundPrompt && SwitchCommand.IsMessageComplete(RequestAnswer.ToString()))
                                                         {
                                                             SwitchCommand curCommand = null;
                                                             lock (PendingCommandQueue)
                                                             {
                                                                 if (PendingCommandQueue.Count() == 0)
                                                                 {
                                                                     if (LostCommandReceived != null)
                                                                     {
                                                                         LostCommandReceived(RequestAnswer.ToString());
                                                                     }
                                                                     RequestAnswer.Clear();
                                                                     FoundPrompt = false;
                                                                     curCommand = null;
                                                                 }
                                                                 else
                                                                 {
                                                                     curCommand = PendingCommandQueue.Dequeue();
                                                                 }
                                                             }
                                                             if (curCommand != null)
                                                             {
                                                                 curCommand.TimeReceived = DateTime.Now;
                                                                 curCommand.InputText = RequestAnswer.ToString();
                                                                 RequestAnswer.Clear();
                                                                 FoundPrompt = false;
                                                                 lock (ReceivedCommandQueue)
                                                                 {
                                                                     ReceivedCommandQueue.Enqueue(curCommand);
                                                                 }
                                                             }
                                                         }
                                                     }
                                                 }
                                             }
                                         }
                                     }
                                     // Reached only when cancellation was requested, so the run is
                                     // marked as cancelled.
                                     arg.Cancel = true;                                     
                                     arg.Result = true;
                                 }
                                 catch (System.Exception e)
                                 {
                                     // Any exception, including a closed port, ends the listener
                                     // loop. The connection is reopened or restarted, but the
                                     // worker does not start itself again, so StartWorkers has to
                                     // be called to resume reading. The exception is returned as
                                     // the worker's result.
                                     if (CommError != null)
                                     {
                                         CommError(null, e);
                                     }
                                     if (!Connection.IsOpen)
                                     {
                                         try
                                         {
                                             Connection.Open();
                                         }
                                         catch (Exception ex)
                                         {
                                             if (CommError != null)
                                             {
                                                 CommError(null, ex);
                                             }

                                             try
                                             {
                                                 Connection.Restart();
                                             }
                                             catch
                                             { }
                                         }
                                     }
                                     arg.Result = e;
                                     arg.Cancel = true;
                                 }
                             }
                             ;
            while (ListenerWorker.IsBusy) ;
            ListenerWorker.RunWorkerAsync();
        }
        protected void StartCommandsWorker()
        {//lance un blackgroundworker dans un thread, ne bloque pas MainEntryWindow
            // Handles received items one at a time, polling every 10 ms while the received queue
            // is empty.
            CommandsWorker = new BackgroundWorker();
            CommandsWorker.WorkerSupportsCancellation = true;
            CommandsWorker.DoWork +=
                             (object s, DoWorkEventArgs arg) =>//lamba expression
                             {
                                 while (!CommandsWorker.CancellationPending)
                                 {
                                     SwitchCommand curCommand = null;
                                     lock (ReceivedCommandQueue)
                                     {
                                         if (ReceivedCommandQueue.Count() > 0)
                                         {
                                             curCommand = ReceivedCommandQueue.Dequeue();
                                         }
                                     }
                                     if (curCommand == null)
                                     {
                                         Thread.Sleep(10);
                                     }
                                     else
                                     {
                                         try
                                         {
                                             // Virtual connection: the command is answered by the
                                             // simulated switch with the connection's serial
                                             // number. If no switch is registered under that
                                             // number, the command is neither simulated nor parsed
                                             // before the events below.
                                             if (Connection is VirtualConnection)
                                             {
                                                 string serialNumber = (Connection as VirtualConnection).SerialNumber;
                                                 if (VirtualSwitches.ContainsKey(serialNumber))
                                                 {
                                                     curCommand.SimulateCommand(VirtualSwitches[serialNumber]);
                                                 }
                                             }
                                             else
                                             {
                                                 // Parses the InputText that the listener stored on
                                                 // the command.
                                                 curCommand.ProcessCommandAnswer();
                                             }
                                             // Unsolicited messages raise only
                                             // UnexpectedCommandReceived, whatever their Success
                                             // value.
                                             if (curCommand is UnexpectedSwitchCommand)
                                             {
                                                 if (UnexpectedCommandReceived != null)
                                                 {
                                                     UnexpectedCommandReceived(curCommand);
                                                 }
                                             }
                                             else if (curCommand.Success)
                                             {
                                                 if (CommandSuccess != null)
                                                 {
                                                     CommandSuccess(curCommand);
                                                 }
                                             }
                                             else if (CommandFailed != null)
                                             {
                                                 CommandFailed(curCommand);
                                             }
                                         }
                                         catch (Exception e)
                                         {
                                             // A parsing failure clears both queues. Commands
                                             // dropped this way never reach the finally block, so
                                             // a SendCommands caller waiting on them counts each
                                             // one as an error after its timeout.
                                             ReSynch();
                                             if (CommandParsingError != null)
                                             {
                                                 CommandParsingError(curCommand, e);
                                             }
                                         }
                                         finally
                                         {
                                             // Done exists only when SendCommands created it. It
                                             // is set after the events, whether the command
                                             // succeeded, failed or threw, so a waiter that wakes
                                             // up already sees the final Success value.
                                             if (curCommand.Done != null)
                                             {
                                                 curCommand.Done.Set();
                                             }
                                         }
                                     }
                                 }
                                 if (CommandsWorker.CancellationPending)
                                 {
                                     arg.Cancel = true;
                                 }
                                 arg.Result = true;
                             }
                             ;
            while (CommandsWorker.IsBusy) ;
            CommandsWorker.RunWorkerAsync();
        }
        #endregion

        #region Manage switch state
        /// <summary>
        /// Empties both queues, each under its own lock. Commands removed here never complete, and
        /// the next answer from the switch is then reported as lost.
        /// </summary>
        public void ReSynch()
        {
            lock (PendingCommandQueue)
            {
                PendingCommandQueue.Clear();
            }
            lock (ReceivedCommandQueue)
            {
                ReceivedCommandQueue.Clear();
            }
        }
        #endregion
        #region Public Methods

        public bool AreWorkersRunning()
        {
            // True only when both workers exist and are still running; a listener that ended on an
            // error makes this false.
            return ((ListenerWorker != null) && (CommandsWorker != null) && ListenerWorker.IsBusy && CommandsWorker.IsBusy);
        }
        protected bool IsSerialListenerRunning()
        {
            return ListenerWorker.IsBusy;
        }
        protected bool IsCommandProcessorRunning()
        {
            return CommandsWorker.IsBusy;
        }
        /// <summary>
        /// Cancellation is cooperative: each worker stops at its next loop check. Each one gets up
        /// to 2 s of busy waiting, commands worker first; after that the method moves on anyway and
        /// empties both queues.
        /// </summary>
        public void StopWorkers()
        {
            CommandsWorker.CancelAsync();
            DateTime Start = DateTime.Now;
            while (CommandsWorker.IsBusy)
            {
                TimeSpan a = DateTime.Now - Start;
                if (a.TotalMilliseconds > 2000)
                {
                    break;
                }
            }
            ListenerWorker.CancelAsync();
            Start = DateTime.Now;
            while (ListenerWorker.IsBusy)
            {
                if ((DateTime.Now - Start).TotalMilliseconds > 2000)
                {
                    break;
                }
            }
            PendingCommandQueue.Clear();
            ReceivedCommandQueue.Clear();
        }

        public void Disconnect()
        {
            // Only closes the connection: the Connection object stays set and the workers keep
            // running.
            this.Connection.Close();
        }
        #endregion
        #region Send Commands
        /// <summary>
        /// Serialises the whole of SendCommand, including retries and their sleeps, so concurrent
        /// senders write and enqueue in a single order that matches the answer order.
        /// </summary>
        object commandLockSend = new object();
        /// <summary>
        /// Sends a command to MultiSwitch.
        /// </summary>
        /// <param name="command"></param>
        public void SendCommand(SwitchCommand command)
        {
            // Synchronize while sending the command to avoid multiple threads to send same command at the same time.
            lock (this.commandLockSend)
            {
                // Without a connection the command is dropped with no event, so it never
                // completes.
                if (this.Connection == null)
                {
                    return;
                }
                if (!this.AcceptCommands)
                {
                    if (CommError != null)
                    {
                        CommError(command, new SwitchException(String.Format("{0} not responding: Ignoring command '{1}'.", this.Connection.ToString(), command.OutputText)));
                    }
                    return;
                }

                // Checked before every send. A failed ping disconnects at once, without trying to
                // write.
                if (!this.Connection.HasPing())
                {
                    if (CommError != null)
                    {
                        CommError(command, new SwitchException("Connection broken (no ping)"));
                    }
                    this.EmergencyDisconnect(command);
                    return;
                }

                // An unsupported command is only reported. It is not queued, so it never
                // completes.
                if (command.IsSupportedByFirmware)
                {
                    bool WriteSucceeded = false;
                    // USB commands are only queued, whatever their WaitForResult value; the
                    // listener thread performs the exchange and fills in the answer.
                    if (this.Connection is GenericUsbComm)
                    {
                        lock (PendingCommandQueue)
                        {
                            PendingCommandQueue.Enqueue(command);
                        }
                    }
                    else
                    {
                        // Ethernet gets 2 attempts and other connections 3. A failed attempt
                        // raises two errors and sleeps 200 ms (Ethernet) or 1000 ms, then raises
                        // "Retrying". For example, a serial port that fails all 3 writes blocks
                        // for about 3 s and then disconnects.
                        int Retries = this.Connection.IsEthernet ? 2 : 3;
                        for (int n = 0; n < Retries; n++)
                        {
                            try
                            {
                                // Stamped on each attempt, so it records the time of the last
                                // write.
                                command.TimeSend = DateTime.Now;
                                this.Connection.Write(command.OutputText);
                                WriteSucceeded = true;
                                break;
                            }
                            catch (Exception e)
                            {
                                if (CommError != null)
                                {
                                    CommError(command, e);
                                    CommError(command, new SwitchException(String.Format("Error: Can't write packet: {0}", command.OutputText)));
                                }
                                // Let a few ms to the switch for buffer overflow situation, otherwise it locks
                                Thread.Sleep(this.Connection.IsEthernet ? 200 : 1000);
                            }
                            if (CommError != null)
                            {
                                CommError(command, new SwitchException("Retrying to send message..."));
                            }
                        }
                        // A command that expects no answer is written but not queued; the listener
                        // pairs answers only with queued commands.
                        if (!WriteSucceeded)
                        {
                            EmergencyDisconnect(command);
                        }
                        else if (command.WaitForResult)
                        {
                            lock (PendingCommandQueue)
                            {
                                PendingCommandQueue.Enqueue(command);
                            }
                        }
                    }
                }
                else
                {
                    if (CommError != null)
                    {
                        CommError(command, new SwitchException("Command not supported"));
                    }
                }
            } // Lock
        }
        /// <summary>
        /// En cas d'erreur de communication avec un switch, ce methode recupere la main et garde le system en securité.
        /// </summary>
        /// <param name="command"></param>
        private void EmergencyDisconnect(SwitchCommand command)
        {
            // Does nothing without a connection. Otherwise it stops the workers, closes and drops
            // the connection, then raises CommError with Data["Command"] = "Disconnect" so
            // handlers can tell this case apart. A failure during teardown is attached as the
            // inner exception.
            if (this.Connection == null)
            {
                return;
            }
            string desc = this.Connection.ToString();
            SwitchException e = null;
            try
            {
                this.StopWorkers();
                this.Disconnect();
                this.ResetConnection();
                e = new SwitchException(String.Format("Error: Connection lost"));
            }
            catch (Exception e2)
            {
                e = new SwitchException(String.Format("Error: Connection lost"), e2);
            }
            e.Data["Command"] = "Disconnect";
            if (CommError != null)
            {
                CommError(command, e);
            }
        }

        /// <summary>
        /// Injects an unsolicited command straight into the received queue, skipping the wire, so
        /// the commands worker handles it as if the switch had sent it.
        /// </summary>
        public void PushUnexpected(UnexpectedSwitchCommand command)
        {
            if (this.Connection == null)
            {
                return;
            }
            if (!this.AcceptCommands)
            {
                if (CommError != null)
                {
                    CommError(command, new SwitchException(String.Format("{0} not responding: Ignoring command.", this.Connection.ToString())));
                }
                return;
            }
            lock (ReceivedCommandQueue)
            {
                ReceivedCommandQueue.Enqueue(command);
            }
        }

        /// <summary>
        /// Returns true when the command completed within waitTime, or at once when it expects no
        /// answer. True does not mean success: callers check Success afterwards, as
        /// SwitchPreset.SendAndCheck does. A command dropped inside SendCommand that expects an
        /// answer waits the full timeout and returns false.
        /// </summary>
        public bool SendCommandAndWait(SwitchCommand cmd, int waitTime = 5000)
        {
            if (!this.AcceptCommands)
            {
                if (CommError != null)
                {
                    CommError(cmd, new SwitchException(String.Format("{0} not responding: Ignoring command.", this.Connection)));
                }
                return false;
            }
            AutoResetEvent done = new AutoResetEvent(false);
            // The handler is subscribed before sending, so a completion that happens quickly is
            // not missed.
            cmd.CommandCompleted += new SwitchCommand.CommandProcessedDelegate(
                () =>
                {
                    done.Set();
                }
            );
            this.SendCommand(cmd);
            if (cmd.WaitForResult)
            {
                if (!done.WaitOne(waitTime))
                {
                    return false;
                }
            }
            return true;
        }


        public void SendCommands(SwitchCommand[] commands, AllCommandsSendDelegate allCommandSendCallback)
        {
            // Formats the connection before the null check below; a missing connection is
            // formatted as an empty string.
            if (!this.AcceptCommands)
            {
                if (CommError != null)
                {
                    CommError(null, new SwitchException(String.Format("{0} not responding: Ignoring command.", this.Connection)));
                }
                return;
            }
            if (this.Connection == null)
            {
                return;
            }
            // Number of commands that timed out or failed, passed to the callback.
            int ErrorCount = 0;
            // Create a blocking stack write on the native thread
            this.Connection.BeginStackWrite();
            foreach (SwitchCommand c in commands)
            {
                // Done is created before sending so the commands worker can set it, and only for
                // commands that expect an answer.
                if (c.WaitForResult)
                {
                    c.Done = new ManualResetEvent(false);
                }
                this.SendCommand(c);
            }
            // End blocking stack write
            this.Connection.EndStackWrite();
            // The commands are waited on in order, each for up to 10 s, so the total wait grows
            // with the count. For example, 3 stuck commands block for about 30 s.
            foreach (SwitchCommand c in commands)
            {
                if (c.WaitForResult)
                {
                    if (!c.Done.WaitOne(10000))// timeout must be enough large for all the commands stacked and executed by switch
                    {
                        ErrorCount++;
                    }
                    else if (!c.Success)
                    {
                        ErrorCount++;
                    }
                }
            }
            // Called on the calling thread once every wait has finished.
            if (allCommandSendCallback != null)
            {
                allCommandSendCallback(commands, ErrorCount);
            }
        }
        #endregion
    }
}
