/*
 * Runs an external JAM or JBC player to program a scaler and relays the player's vector traffic to
 * the product over Ethernet. InstallFirmware picks the player from the file name and starts it
 * with redirected output. On the same thread it then calls Start, which serves a named pipe for
 * the player. Start reads single-byte requests: 'P' is followed by a status query, 'D' reads
 * ScalerFirmwareData.txt, packs its digit characters and sends them as VoyagerCommand writes, and
 * any other byte ends the session. Each request gets a reply on the pipe, and the session is
 * bracketed by an opening command 0 and a closing command 1. Status text and end-of-run counters
 * go to the progress callback, and a false return from it asks the loop to stop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;

namespace ObvaVo.Scaler
{
    public class ScalerFirmwareUpdater
    {
        /// <summary>
        /// Arguments placed before the quoted file name. InstallBootArg (the CONFIGURE action) is
        /// used when installLoader is true. InstallArg (the PROGRAM action, with DO_BLANK_CHECK and
        /// DO_VERIFY defined as 0) is used otherwise.
        /// </summary>
        public const string InstallBootArg = "-v -aCONFIGURE";
        public const string InstallArg = "-v -aPROGRAM -dDO_BLANK_CHECK=0 -dDO_VERIFY=0";

        public LandeNex Product { get; protected set; }

        public ScalerFirmwareUpdater(LandeNex product)
        {
            Product = product;
        }

        /// <summary>
        /// dataReceived and errorReceived get the player's stdout and stderr lines as they arrive,
        /// on threads other than the caller's, while this thread is busy in Start. progress gets
        /// Start's status text. The call returns only after the player process exits.
        /// </summary>
        public void InstallFirmware(String fileName, Boolean installLoader, DataReceivedEventHandler dataReceived,
                                   DataReceivedEventHandler errorReceived, Func<string, bool> progress)
        {
            // detect jam or jbc file type and find tool
            string inFileName = fileName;
            string slaveName = "";
            FirmwareFile file;


            // A name ending in .scaler, matched case-insensitively, is opened as a FirmwareFile,
            // and its ExtractedScalerFirmwarePath replaces the input name. Any other name is used
            // as given.
            if (fileName.EndsWith(".scaler", StringComparison.InvariantCultureIgnoreCase))
            {
                file = new FirmwareFile(fileName);
                inFileName = file.ExtractedScalerFirmwarePath;
            }

            // The tool is chosen by whether the lowercased path contains ".jam" or ".jbc"
            // anywhere, not only at the end, with ".jam" checked first. A missing tool throws
            // FileNotFoundException. Any other name throws InvalidDataException. Both happen
            // before any process starts.
            if (inFileName.ToLower().Contains(".jam"))
            {
                slaveName = Constants.ApplicationPath + "JamPlayer.exe";

                if (!File.Exists(slaveName))
                {
                    throw new FileNotFoundException("JAM Tool not found.");
                }

            }
            else if (inFileName.ToLower().Contains(".jbc"))
            {
                slaveName = Constants.ApplicationPath + "JbcPlayer.exe";

                if (!File.Exists(slaveName))
                {
                    throw new FileNotFoundException("JBC Tool not found.");
                }
            }
            else
            {
                throw new InvalidDataException(String.Format("Invalid file type for scaler: {0}", inFileName));
            }

            // Create the argument depending on loading the boot sector too or not.
            string args = "";
            // The file name is wrapped in double quotes so that a path containing spaces stays a
            // single argument after the chosen option string.
            if (installLoader)
                args = InstallBootArg + " \"" + inFileName + "\"";
            else
            {
                args = InstallArg + " \"" + inFileName + "\"";
            }

            // Create the command to launch.
            var psi = new ProcessStartInfo(slaveName, args);
            // Redirecting the output streams requires UseShellExecute to be false. The handlers
            // are attached before Start, and BeginOutputReadLine and BeginErrorReadLine start the
            // asynchronous line reads that raise them.
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;

            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;

            // Add to the slave process the console to read the debug log.
            Process slave = new Process();
            slave.StartInfo = psi;
            slave.OutputDataReceived += dataReceived;
            slave.ErrorDataReceived += errorReceived;

            slave.Start();
            slave.BeginOutputReadLine();
            slave.BeginErrorReadLine();

            // Launch the communication loop
            Start(progress);


            // Wait for the end of the slave.
            slave.WaitForExit();
            slave.CancelOutputRead();
            slave.CancelOutputRead();
        }


        /// <summary>
        /// Runs one pipe session with the product. The pipe is created with a maximum of one server
        /// instance for its name, so concurrent sessions cannot share it.
        /// </summary>
        public void Start(Func<string, bool> progress)
        {
            // Use named pipes to communicate between the scaler jam/jbc player and this process.
            
            using (NamedPipeServerStream serverStream = new NamedPipeServerStream("SydaLixScalerPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {

                // Maximum wait of 10 Sec
                var asyncResult = serverStream.BeginWaitForConnection(null, null);

                progress("Waiting 10 seconds for a connection (if needed)");

                bool connected = false;
                // Polls up to ten times for 1000 ms each. Once the wait is signalled,
                // EndWaitForConnection completes it. After ten misses the method reports that no
                // connection came and returns before any command is sent to the product.
                for (int i = 0; i < 10; i++)
                {
                    connected = asyncResult.AsyncWaitHandle.WaitOne(1000);


                    if (connected)
                    {
                        serverStream.EndWaitForConnection(asyncResult);
                        break;
                    }
                    progress("Waiting for connection...");
                }
                
                if (connected)
                {
                    progress("Connection established!");
                }
                else
                {
                    progress("No connection requests");
                    return; // No point in running the expensive scaler operation because we won't be able
                            // to feed it during the operation.
                }

                // Loop until the player closes the connection
                bool stop = false;
                bool checkLastStatus = false;
                bool firstHalf = false;
                bool secondHalf = false;

                #region Init (Create connection)
                // Start by sending vector begin
                LandeNex prod = Product;
                // Opens the product session with command 0 and a payload of three zero bytes.
                // Later payloads use the same form, two zero bytes and then a count, so this one
                // carries no data bytes. Its log is passed to progress.
                var intCmd = new VoyagerCommand(prod, ECommInterfaces.Ethernet, 0, new byte[] { 0, 0, 0 });
                intCmd.Compile();
                intCmd.Execute();
                progress(intCmd.TxtLog);
                #endregion

                #region Statistics
                long countP = 0;
                long commandD = 0;
                long commandDHighCompression = 0;
                long commandDMediumCompression = 0;
                long commandsUSBCommand2Issued = 0;
                long commandsUSBCommand3Issued = 0;
                long commandsUSBCommand4Issued = 0;
                long evenCommand3Corrections = 0;
                long mediumCompressedSentPrematurily = 0;
                long commandsUSBCommand2IssuedFillStat = 0;
                // Maps each data-file length to the number of times it was seen. It is printed at
                // the end of the session.
                var dicLengthStat = new Dictionary<long, long>();
                #endregion

                // Chooses between packing a short tail into the same transfer and sending tail
                // digits one per command. It starts false here, and the branches below are keyed
                // on it.
                bool packRemainder = false;

                #region Execution
                while (!stop)
                {
                    // Reads one request byte per iteration. ReadByte returns -1 once the other end
                    // closes; that value falls into the default case and stops the loop.
                    int curB = serverStream.ReadByte();

                    // After a 'P', the next two bytes are consumed here and never dispatched. The
                    // first must be '.', and the second is the status digit. If the first byte is
                    // not '.', the sequence is abandoned and that byte is dropped.
                    if (checkLastStatus)
                    {
                        if (firstHalf)
                        {
                            firstHalf = false;
                            // Expect a '.'
                            if (curB == 46) // '.'
                            {
                                secondHalf = true;
                            }
                            else
                            {
                                checkLastStatus = false;
                                secondHalf = false;
                            }
                        }
                        else if (secondHalf)
                        {
                            // byte.Parse of the one-character string succeeds only for a decimal
                            // digit. Any other character throws FormatException, which leaves the
                            // method without the closing command.
                            byte statusCode = byte.Parse(((char)curB).ToString());
                            secondHalf = false;

                            #region Statistics
                            commandsUSBCommand2Issued++;
                            #endregion

                            // Handle last status.

                            // 2X
                            // Request last status from the scaler.
                            var statusChk = new VoyagerCommand(Product, ECommInterfaces.Ethernet, 2, new byte[] { 0, 0, 1, statusCode });
                            statusChk.Compile();
                            statusChk.Execute();

                            // P.OK.
                            serverStream.Write(new byte[] {80, 46, 79, 75, 46, (byte) (statusChk.Input[5] == 1
                                                                                           ? 49
                                                                                           : 48)}, 0, 6);

                            checkLastStatus = false;
                            firstHalf = false;
                            secondHalf = false;
                        }
                        else
                        {
                            checkLastStatus = false;
                            firstHalf = false;
                            secondHalf = false;
                        }
                        continue;
                    }

                    // The case labels are chars compared against the int from ReadByte, so each
                    // label matches that character's code.
                    switch (curB)
                    {
                        case 'P': // P - Command Vector end
                            #region Statistics
                            countP++;
                            #endregion

                            #region Execution
                            checkLastStatus = true;
                            firstHalf = true;
                            secondHalf = false;
                            #endregion
                            break;

                        case 'D': // D - Command Vector Data transfer
                            #region Statistics
                            commandD++;
                            #endregion

                            #region Execution
                            #region Fetching
                            // The data file is read from the current working directory on every
                            // 'D', so its content at that moment is what gets sent. Each character
                            // is treated as a digit: subtracting 0x30 below turns '0' through '3'
                            // into 0 through 3.
                            var txtFilen = File.ReadAllBytes("ScalerFirmwareData.txt");

                            #region Statistics
                            if (dicLengthStat.ContainsKey(txtFilen.Count()))
                            {
                                dicLengthStat[txtFilen.Count()] += 1;
                            }
                            else
                            {
                                dicLengthStat[txtFilen.Count()] = 1;
                            }
                            #endregion

                            var arrLength = txtFilen.Count();
                            var output = new List<byte>();
                            var extraneous = new List<byte>();
                            byte lastOutputCastTransform = 0;
                            byte lastCharCastTransformOne = 0;
                            byte lastCharCastTransformTwo = 0;
                            bool highCompress = false;
                            bool endStreamHasOne = false;
                            #endregion

                            #region Byte Transformation
                            // Files of 56 characters or fewer go through 4-to-1 packing, and
                            // longer ones through 8-to-1 packing. An empty file also lands here:
                            // it sends nothing but still receives the acknowledgement.
                            if (arrLength <= 56) // This is a medium compressed result or filling (not highly compressed (high compression always yields over ~ 59 bytes at least)
                            {
                                #region Statistics
                                commandDMediumCompression++;
                                #endregion

                                #region Compression
                                // Four digits, each expected to be 0 to 3, fill one byte at two
                                // bits apiece, with the first character in the lowest bits. For
                                // example, "1230" gives 1 | 2<<2 | 3<<4 | 0<<6 = 0x39. At most 14
                                // bytes come out of 56 characters.
                                for (int i = 0; i < arrLength; i += 4)
                                {
                                    byte result = 0;
                                    if (arrLength - i >= 4) // a 4-set available
                                    {
                                        var byte4 = (byte)(txtFilen[i] - 0x30);
                                        var byte3 = (byte)(txtFilen[i + 1] - 0x30);
                                        var byte2 = (byte)(txtFilen[i + 2] - 0x30);
                                        var byte1 = (byte)(txtFilen[i + 3] - 0x30);

                                        result = (byte)((byte1 << 6) | (byte2 << 4) | (byte3 << 2) | byte4);
                                        output.Add(result);
                                    }
                                    else
                                    {
                                        #region Statistics
                                        mediumCompressedSentPrematurily++;
                                        #endregion

                                        // incomplete set, this is the last read
                                        var byte4 = (byte)(txtFilen[i] - 0x30);
                                        var byte3 = ((txtFilen.Count() - (i + 1)) > 0) ? (byte)(txtFilen[i + 1] - 0x30) : (byte)0;
                                        var byte2 = ((txtFilen.Count() - (i + 2)) > 0) ? (byte)(txtFilen[i + 2] - 0x30) : (byte)0;
                                        var byte1 = ((txtFilen.Count() - (i + 3)) > 0) ? (byte)(txtFilen[i + 3] - 0x30) : (byte)0;


                                        if (packRemainder)
                                        {
                                            result = (byte)((byte1 << 6) | (byte2 << 4) | (byte3 << 2) | byte4);
                                            output.Add(result);
                                        }
                                        else
                                        {
                                            // send only the remaining extraneous bytes (not enough for a 4 byte set)
                                            for (int Index = i; Index < arrLength; Index++)
                                                extraneous.Add((byte)(txtFilen[Index] - 0x30));
                                        }

                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                #region Statistics
                                commandDHighCompression++;
                                #endregion

                                // Every 20th long transfer reports commandDHighCompression/2000 as
                                // a percentage: the 20th reports 1% and the 200th reports 10%. A
                                // false return sets stop, but this transfer still completes and is
                                // acknowledged before the loop ends.
                                if (commandDHighCompression % 20 == 0 && !progress(String.Format("{0}%", (commandDHighCompression / 2000d) * 100d)))
                                {
                                    stop = true;
                                }

                                #region Compression
                                // High compression transform
                                highCompress = true;
                                // When the last character is odd, or the length is not a multiple
                                // of 8, the tail of 1 to 8 characters is held back from the 8-to-1
                                // packing. A length of 64 with an odd end holds back 8 and packs 56;
                                // a length of 61 holds back 5 and packs 56.
                                endStreamHasOne = (txtFilen[txtFilen.Count() - 1] & 1) == 1 || arrLength % 8 != 0;
                                if (endStreamHasOne)
                                {
                                    #region Statistics
                                    evenCommand3Corrections++;
                                    #endregion

                                    lastOutputCastTransform = (byte)((arrLength % 8));
                                    if (lastOutputCastTransform == 0)
                                    {
                                        lastOutputCastTransform = 8;
                                    }
                                    arrLength -= lastOutputCastTransform;
                                }


                                // After any trim, arrLength is a multiple of 8, so i + 7 stays
                                // inside the array.
                                for (int i = 0; i < arrLength; i += 8)
                                {
                                    var byte8 = (byte)(txtFilen[i] - 0x30);
                                    var byte7 = (byte)(txtFilen[i + 1] - 0x30);
                                    var byte6 = (byte)(txtFilen[i + 2] - 0x30);
                                    var byte5 = (byte)(txtFilen[i + 3] - 0x30);
                                    var byte4 = (byte)(txtFilen[i + 4] - 0x30);
                                    var byte3 = (byte)(txtFilen[i + 5] - 0x30);
                                    var byte2 = (byte)(txtFilen[i + 6] - 0x30);
                                    var byte1 = (byte)(txtFilen[i + 7] - 0x30);

                                    byte result = 0;
                                    // Eight digits make one byte. The digit at offset 7 lands in
                                    // bit 6, the one at offset 6 in bit 5, and so on down to
                                    // offset 1 in bit 0. The first digit is shifted right by one
                                    // and ORed into bit 0. For example, "01000001" gives 0x40 from
                                    // offset 7 and 0x01 from offset 1, so 0x41.
                                    result = (byte)((byte1 << 6) | (byte2 << 5) | (byte3 << 4) | (byte4 << 3) | (byte5 << 2) | (byte6 << 1) | byte7 | (byte8 >> 1));

                                    output.Add(result);
                                }

                                if (endStreamHasOne) // handle end of stream
                                {
                                    // With packRemainder set, the held-back tail is packed two
                                    // bits per character into one byte, or into two bytes when
                                    // more than four characters were held back.
                                    if (packRemainder)
                                    {
                                        var byteEnd3 = lastOutputCastTransform > 3 ? (byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform] - 0x30) : (byte)0x0;
                                        var byteEnd2 = lastOutputCastTransform > 2 ? (byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform + 1] - 0x30) : (byte)0x0;
                                        var byteEnd1 = lastOutputCastTransform > 1 ? (byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform + 2] - 0x30) : (byte)0x0;
                                        var byteEnd0 = lastOutputCastTransform > 0 ? (byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform + 3] - 0x30) : (byte)0x0;
                                        lastCharCastTransformOne = (byte)((byteEnd0 << 6) | (byteEnd1 << 4) | (byteEnd2 << 2) | byteEnd3);
                                        if (lastOutputCastTransform > 4)
                                        {
                                            var byteExtra7 = lastOutputCastTransform > 7 ? (byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform + 4] - 0x30) : (byte)0x0;
                                            var byteExtra6 = lastOutputCastTransform > 6 ? (byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform + 5] - 0x30) : (byte)0x0;
                                            var byteExtra5 = lastOutputCastTransform > 5 ? (byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform + 6] - 0x30) : (byte)0x0;
                                            var byteExtra4 = lastOutputCastTransform > 4 ? (byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform + 7] - 0x30) : (byte)0x0;
                                            lastCharCastTransformTwo = (byte)((byteExtra4 << 6) | (byteExtra5 << 4) | (byteExtra6 << 2) | byteExtra7);
                                        }
                                    }
                                    else
                                    {
                                        // send only the remaining extraneous bytes (not enough for a full set)
                                        for (int Index = 0; Index < lastOutputCastTransform; Index++)
                                            extraneous.Add((byte)(txtFilen[txtFilen.Count() - lastOutputCastTransform + Index] - 0x30));
                                    }
                                }
                                #endregion
                            }
                            #endregion

                            #region Byte wrapping
                            // Splits the packed bytes into blocks of at most 58. For example, a
                            // 4096-character file ending in an even character yields 512 bytes:
                            // eight full blocks and one block of 48. A medium result never exceeds
                            // 14 bytes, so it is always a single block.
                            var outputWrapped = new List<byte[]>();
                            var subList = new List<byte>();
                            for (int i = 0; i < output.Count(); i++)
                            {
                                subList.Add(output[i]);
                                if (subList.Count() == 58)
                                {
                                    outputWrapped.Add(subList.ToArray());
                                    subList.Clear();
                                }
                            }
                            if (subList.Count() > 0)
                            {
                                outputWrapped.Add(subList.ToArray());
                            }



                            var ibSend = 0;
                            var lastPerc = 0;

                            foreach (byte[] block in outputWrapped)
                            {
                                ibSend++;

                                // add the 3 byte length header to the sent data
                                var header = new List<byte>(new byte[] { 0x00, 0x00, (byte)block.Count() });
                                header.AddRange(block);

                                // Blocks from the long-file path go out as VectorMegaWrite and
                                // short-file blocks as VectorWrite. They are executed one after
                                // another, each with a 40000 wait override.
                                var vCmd = highCompress ? EJtagCommands.VectorMegaWrite : EJtagCommands.VectorWrite;
                                if (highCompress)
                                    commandsUSBCommand4Issued++;
                                else
                                    commandsUSBCommand3Issued++;

                                var dataCom = new VoyagerCommand(Product, ECommInterfaces.Ethernet, (byte)vCmd, header.ToArray()) { WaitOverride = 40000 };
                                dataCom.Compile();
                                dataCom.Execute();


                                // Per-block progress is reported only for transfers of more than
                                // 2000 blocks, and only when the integer percentage changes.
                                // curPerc is 1 plus the share sent so far: with 4000 blocks, block
                                // 1 reports 1% and block 40 reports 2%. A false return sets stop,
                                // but the remaining blocks are still sent.
                                if (outputWrapped.Count() > 2000)
                                {
                                    var curPerc = 1 + (ibSend * 100) / outputWrapped.Count();
                                    if (curPerc != lastPerc)
                                    {
                                        lastPerc = curPerc;
                                        if (!progress(String.Format("{0}%", curPerc)))
                                        {
                                            stop = true;
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region Extraneous (non 4 byte chunks data)
                            if (packRemainder)
                            {
                                if (endStreamHasOne)
                                {
                                    byte[] subbwa;
                                    if (lastOutputCastTransform <= 4)
                                        subbwa = new byte[] { lastCharCastTransformOne };
                                    else
                                        subbwa = new byte[] { lastCharCastTransformOne, lastCharCastTransformTwo };

                                    var subData = new VoyagerCommand(Product, ECommInterfaces.Ethernet, 3, subbwa) { WaitOverride = 40000};
                                    subData.Compile();
                                    subData.Execute();
                                }
                            }
                            else if (extraneous.Count() == 4)
                            {
                                var subByte = (byte)((extraneous[3] << 6) | (extraneous[2] << 4) | (extraneous[1] << 2) | (extraneous[0]));
                                var subData = new VoyagerCommand(Product, ECommInterfaces.Ethernet, 3, new byte[] { 0x00, 0x00, 0x01, subByte }) { WaitOverride = 40000 };
                                subData.Compile();
                                subData.Execute();
                            }
                            else // extraneous data transform require different transmission mechanism
                            {
                                // Any other count, including zero, sends one command 2 per digit,
                                // each with a 40000 wait override.
                                foreach (var bVal in extraneous)
                                {
                                    #region Statistics
                                    commandsUSBCommand2IssuedFillStat += 1;
                                    #endregion

                                    var subData = new VoyagerCommand(Product, ECommInterfaces.Ethernet, 2, new byte[] { 0x00, 0x00, 0x01, bVal }) { WaitOverride = 40000 };
                                    subData.Compile();
                                    subData.Execute();
                                }
                            }
                            #endregion

                            // The acknowledgement is written only after every block and leftover
                            // command for this request has executed.
                            serverStream.Write(new byte[] { (byte)'D', (byte)'.', (byte)'O', (byte)'K' }, 0, 4);
                            #endregion
                            break;
                        // 'Q', any unrecognised byte and the -1 end-of-stream value all stop the
                        // loop. The closing command still runs afterwards.
                        case 'Q': // Q - Closing Connections.
                        default:
                            stop = true;
                            break;
                    }
                }
                #endregion

                // Send command 1 ENDCOM, issue command 1 OK.
                var endCmd = new VoyagerCommand(Product, ECommInterfaces.Ethernet, 1, new byte[] { 0, 0, 0 });
                endCmd.Compile();
                endCmd.Execute();
                progress(endCmd.TxtLog);

                #region Statistics

                // The totals are only passed to progress; its return values are ignored from here
                // on.
                progress(String.Format("Total 'P' commands received: {0}", countP));
                progress(String.Format("Total 'D' commands received: {0}", commandD));
                progress(String.Format("Total 'D' commands (medium compress) received: {0}", commandDMediumCompression));
                progress(String.Format("Total 'D' commands (high compress) received: {0}", commandDHighCompression));
                progress(String.Format("*** Total commands received: {0}", countP + commandD));

                progress(String.Format("Total USB commands '2' done: {0}", commandsUSBCommand2Issued));
                progress(String.Format("Total USB commands '3' done: {0}", commandsUSBCommand3Issued));
                progress(String.Format("Total USB commands '4' done: {0}", commandsUSBCommand4Issued));
                progress(String.Format("Total USB commands '2' (filling for cmd 3 and 4) done: {0}", commandsUSBCommand2IssuedFillStat));
                // This total adds the status queries, both kinds of block writes and the per-digit
                // fill commands. The command 3 sent for a tail is not counted in any of them.
                progress(String.Format("Total USB commands done: {0}", commandsUSBCommand2Issued + commandsUSBCommand3Issued + commandsUSBCommand4Issued + commandsUSBCommand2IssuedFillStat));

                progress(String.Format("Total times the last byte is '1' during high compress (requires byte separation): {0}", evenCommand3Corrections));
                progress(String.Format("Total times the byte stream is not module 4 for medium compress: {0}", mediumCompressedSentPrematurily));
                progress(String.Format("Stats about send files:", String.Empty));

                foreach (var entry in dicLengthStat)
                {
                    progress(String.Format("\tSize {0} has been send {1} times", entry.Key, entry.Value));
                }
                #endregion
            }
        }

        

        
    }
}
