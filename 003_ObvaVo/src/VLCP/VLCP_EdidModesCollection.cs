/*
 * Tracks the EDIDs a device reports and which one is in use. Refresh clears the dictionary and
 * sends one batch of VLCP requests chosen by device family. It keeps each reply that ExtractEdid
 * turns into bytes beginning 00 FF, and for the Titan family it then reads the current mode from
 * the "C?" reply. SetAsActive checks the request against the device family and the EDIDs found,
 * refreshes once if the wanted EDID is missing, and sends the mode command.
 * ConvertFromEdidModeToEdidType maps a mode to a dictionary key, falling back to the Valvalin
 * EDID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using ObvaVo.Scripts;
using System.Threading;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// One EDID kind with its bytes; IsActive compares by reference with the parent's
    /// CurrentEdidMode.
    /// </summary>
    public class VlcpEdidMode : VlcpBase
    {
        public VlcpEdidModes EdidModes { get; set; }
        public EEdidType Mode { get; set; }
        public Byte[] Edid { get; set; }

        /// <summary>
        /// Returns true if this mode is actually running as the current mode in the Core Module we are monitoring
        /// </summary>
        public bool IsActive { get { return EdidModes.CurrentEdidMode == this; } }

        public VlcpEdidMode(VlcpEdidModes edidModes, EEdidType mode)
            : base( edidModes.Mvm, edidModes.Vlcp)
        {
            EdidModes = edidModes;
            Mode = mode;
        }

    }

    public class VlcpEdidModes : VlcpBase
    {
        /// <summary>
        /// The current mode and type are set only by the Titan branch of Refresh; for the Ruby
        /// family they keep whatever value they had.
        /// </summary>
        public CoreModule Device;

        public Dictionary<EEdidType, VlcpEdidMode> EdidModes;
        public VlcpEdidMode CurrentEdidMode;
        public EEdidType CurrentEdidType;

        public VlcpEdidModes(CoreModule device) : base(device.Mvm, device.Vlcp)
        {
            Device = device;
            EdidModes = new Dictionary<EEdidType, VlcpEdidMode>();
        }

        /// <summary>
        /// Devices that are neither Ruby nor Titan are left untouched, without clearing the list.
        /// </summary>
        public void Refresh(BackgroundWorker bw)
        {
            // Only if RX or TX
            if ((Device.IsRubyFamily == false) && (Device.IsTitanFamily == false))
                return;

            // Clear EDID list
            EdidModes.Clear();

            // Send request to get list of EDID
            // ---
            List<string> commands = new List<string>();

            // Ruby devices request only the remote EDID.
            if (Device.IsRubyFamily)
            {
                commands.Add("I8,3");
            }
            else if (Device.IsTitanFamily)
            {
                // Titan devices request the current mode and three EDIDs in a single batch.
                commands.Add("C?");
                commands.Add("I8,0");
                commands.Add("I8,1");
                commands.Add("I8,4");
            }

            // Replies are looked up by their command text, so each key used below must match a
            // command added above.
            var re = this.Vlcp.CallVlcpFunctionsWithArray(commands.ToArray(), Device.Remote, bw, false, 0);

            // If TX
            // ---
            if (Device.IsTitanFamily)
            {
                // Get Valvalin EDID
                // ---
                this.Vlcp.ParseResult(bw, "Valvalin Edid", () =>
                {
                    // An entry is created only when the extracted bytes begin 00 FF, so a missing
                    // key means that EDID was not read.
                    var edidDataForValvalinEdid = re["I8,0"];
                    var edidValvalinEdidBin = ExtractEdid(edidDataForValvalinEdid);
                    if (edidValvalinEdidBin != null && edidValvalinEdidBin.Count() > 0)
                        if (edidValvalinEdidBin[0] == 0x00)
                            if (edidValvalinEdidBin[1] == 0xff) // Check format...
                            {
                                EdidModes[EEdidType.ValvalinEdid] = new VlcpEdidMode(this, EEdidType.ValvalinEdid);
                                EdidModes[EEdidType.ValvalinEdid].Edid = edidValvalinEdidBin;
                            }
                });

                // Get Local EDID
                // ---
                this.Vlcp.ParseResult(bw, "Local Edid", () =>
                {
                    var edidDataForLocalEdid = re["I8,1"];
                    var edidLocalEdidBin = ExtractEdid(edidDataForLocalEdid);
                    if (edidLocalEdidBin != null && edidLocalEdidBin.Count() > 0)
                        if (edidLocalEdidBin[0] == 0x00)
                            if (edidLocalEdidBin[1] == 0xff) // Check format...
                            {
                                EdidModes[EEdidType.LocalEdid] = new VlcpEdidMode(this, EEdidType.LocalEdid);
                                EdidModes[EEdidType.LocalEdid].Edid = edidLocalEdidBin;
                            }

                });

                // Get Saved EDID
                // ---
                this.Vlcp.ParseResult(bw, "Stored Edid", () =>
                {
                    var edidDataForSaveEdid = re["I8,4"];
                    var edidSavedEdidBin = ExtractEdid(edidDataForSaveEdid);
                    if (edidSavedEdidBin != null && edidSavedEdidBin.Count() > 0)
                        if (edidSavedEdidBin[0] == 0x00)
                            if (edidSavedEdidBin[1] == 0xff) // Check format...
                            {
                                EdidModes[EEdidType.StoredEdid] = new VlcpEdidMode(this, EEdidType.StoredEdid);
                                EdidModes[EEdidType.StoredEdid].Edid = edidSavedEdidBin;
                            }
                });

                // EDID current mode
                this.Vlcp.ParseResult(bw, "Current Edid", () =>
                {
                    //Send request to check Edid current mode
                    var ev = re["C?"];

                    // A null reply to "C?" falls back to the Valvalin EDID.
                    if (ev != null)
                    {

                        // ConvertFromEdidModeToEdidType returns ValvalinEdid for any mode whose
                        // EDID was not read.
                        EEdidMode tt = EEdidMode.Valvalin;

                        // The first element of the "C?" reply is taken as the EEdidMode number.
                        tt = (EEdidMode)ev.GetArrayElement<int>(0, "");
                        CurrentEdidType = ConvertFromEdidModeToEdidType(tt);

                        // Both fallbacks index the Valvalin entry directly, so they rely on that
                        // EDID having been read in this Refresh.
                        if (EdidModes.ContainsKey(CurrentEdidType))
                            CurrentEdidMode = EdidModes[CurrentEdidType];
                        else
                            CurrentEdidMode = EdidModes[EEdidType.ValvalinEdid];
                    }
                    else
                    {
                        // When a RX is not connected to any TX  
                        CurrentEdidType = EEdidType.ValvalinEdid;
                        CurrentEdidMode = EdidModes[CurrentEdidType];
                    }

                });

                // Returning here keeps Titan devices out of the Ruby branch below.
                return;
            }


            // If RX
            // ---
            if (Device.IsRubyFamily)
            {
                // Get Remote EDID
                // ---
                this.Vlcp.ParseResult(bw, "Remote Edid", () =>
                {
                    var edidDataForRemoteEdid = re["I8,3"];
                    var edidRemoteEdidBin = ExtractEdid(edidDataForRemoteEdid);
                    if (edidRemoteEdidBin != null && edidRemoteEdidBin.Count() > 0)
                        if (edidRemoteEdidBin[0] == 0x00)
                            if (edidRemoteEdidBin[1] == 0xff) // Check format...
                            {
                                EdidModes[EEdidType.RemoteEdid] = new VlcpEdidMode(this, EEdidType.RemoteEdid);
                                EdidModes[EEdidType.RemoteEdid].Edid = edidRemoteEdidBin;
                            }

                });
            }

        }

        /// <summary>
        /// The converter returns the requested type only if that EDID is present. For example,
        /// Stored with no stored EDID returns ValvalinEdid, and so does any mode without a case
        /// here, such as Apply.
        /// </summary>
        private EEdidType ConvertFromEdidModeToEdidType(EEdidMode mode)
        {
            switch (mode)
            {
                case EEdidMode.Valvalin:
                    if (EdidModes.ContainsKey(EEdidType.ValvalinEdid))
                        return EEdidType.ValvalinEdid;
                    break;

                case EEdidMode.Stored:
                    if (EdidModes.ContainsKey(EEdidType.StoredEdid))
                        return EEdidType.StoredEdid;
                    break;

                case EEdidMode.Local:
                    if (EdidModes.ContainsKey(EEdidType.LocalEdid))
                        return EEdidType.LocalEdid;
                    break;
            }

            return EEdidType.ValvalinEdid;
        }

        /// <summary>
        /// The first eight reply elements are joined into one byte array, and any further elements
        /// are ignored. Each element is split on ':' and its second piece is converted with
        /// StringNoSpaceToByteArray, so each of the eight must have text after a colon.
        /// </summary>
        private byte[] ExtractEdid(ScriptArray commandResult)
        {
            if (commandResult == null)
                return null;

            // Fewer than eight elements means no EDID, and null is returned just as for a missing
            // reply.
            if (commandResult.ArrayElements.Count() < 8)
                return null;

            // Analyse the "mess" from Titan

            string[] parts = new string[]{ 
                      commandResult.GetArrayElement<string>(0, "")
                    , commandResult.GetArrayElement<string>(1, "")
                    , commandResult.GetArrayElement<string>(2, "")
                    , commandResult.GetArrayElement<string>(3, "")
                    , commandResult.GetArrayElement<string>(4, "")
                    , commandResult.GetArrayElement<string>(5, "")
                    , commandResult.GetArrayElement<string>(6, "")
                    , commandResult.GetArrayElement<string>(7,"")
            };

            List<byte> list = new List<byte>();
            foreach (string part in parts)
            {
                string[] items = part.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                list.AddRange(ConversionHelper.StringNoSpaceToByteArray(items[1]));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns false only when a check below fails; once a command has been sent it returns
        /// true.
        /// </summary>
        public bool SetAsActive(EEdidMode edidMode, BackgroundWorker bw)
        {
            // Sending to a TX requires a Ruby device that has a remote EDID from the last Refresh.
            if (edidMode == EEdidMode.SendEdidToTx)
            {
                if (Device.IsRubyFamily == false)
                {
                    bw.ReportLog("VLCP", LogEntryStatus.Error, "Only RX devices can send their EDID to TX units");
                    return false;
                }

                if (EdidModes.ContainsKey(EEdidType.RemoteEdid) == false)
                {
                    bw.ReportLog("VLCP", LogEntryStatus.Error, "No monitor detected on this RX unit.");
                    return false;
                }
                    this.Vlcp.SafeCallVlcpFunction(string.Format("Set EDID {0}", edidMode), CMD.Edid.SetCurrentEdidMode(edidMode), Device.Remote, bw);
            }
            else if (edidMode == EEdidMode.GetEdidFromRx)
            {
                // Only the Titan family gets past this check; a missing local EDID further down is
                // only logged, and the command is still sent.
                if (Device.IsTitanFamily == false)
                {
                    bw.ReportLog("VLCP", LogEntryStatus.Error, "Only TX devices can send their EDID to TX units");
                    return false;
                }

                if (EdidModes.ContainsKey(EEdidType.LocalEdid) == false)
                {
                    bw.ReportLog("VLCP", LogEntryStatus.Error, "No monitor detected on the local TX (Will try to get the EDID via Fiber from any RX connected to this TX unit).");
                }

                this.Vlcp.SafeCallVlcpFunction(string.Format("Set EDID {0}", edidMode), CMD.Edid.SetCurrentEdidMode(edidMode), Device.Remote, bw);

            }
            else if (edidMode == EEdidMode.Apply)
            {
                // Send EDID must be applied
                bw.ReportLog("VLCP", LogEntryStatus.Ok, "Restarting device...");
                // No answer is awaited, and the fixed 2-second sleep blocks the calling thread
                // before "restarted" is logged.
                this.Vlcp.CallVlcpFunctionNoAnswer(CMD.Edid.SetCurrentEdidMode(edidMode), Device.Remote, bw);
                Thread.Sleep(2000);
                bw.ReportLog("VLCP", LogEntryStatus.Ok, "Device restarted");
            }
            else
            {
                // Stored or Local mapping to ValvalinEdid means the converter fell back because
                // that EDID is missing.
                EEdidType edidType = ConvertFromEdidModeToEdidType(edidMode);

                // A missing EDID triggers one Refresh and a second check. For example, Local with
                // no local EDID maps to Valvalin, and if it is still absent after the refresh the
                // method returns false without sending anything.
                if (EdidModes.ContainsKey(edidType) == false || ((edidMode == EEdidMode.Stored || edidMode == EEdidMode.Local) && edidType == EEdidType.ValvalinEdid))
                {
                    bw.ReportLog("VLCP", LogEntryStatus.Error, "Searching for EDID...");
                    Refresh(bw);
                    edidType = ConvertFromEdidModeToEdidType(edidMode);
                    if (EdidModes.ContainsKey(edidType) == false || ((edidMode == EEdidMode.Stored || edidMode == EEdidMode.Local) && edidType == EEdidType.ValvalinEdid))
                    {
                        bw.ReportLog("VLCP", LogEntryStatus.Error, "Desired EDID not found");
                        return false;
                    }
                }

                this.Vlcp.SafeCallVlcpFunction(string.Format("Set EDID {0}", edidMode), CMD.Edid.SetCurrentEdidMode(edidMode), Device.Remote, bw);
            }

            return true;
        }
    }
}
