using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace ObvaVo
{
    public static class EthernetUtil
    {
        /// <summary>
        /// Sends up to pingMaxCount echo requests, each with a 1000 ms timeout, and stops at the
        /// first success. It returns true only if the last attempt succeeded. With a pingMaxCount
        /// of zero or below, status stays Unknown and the result is false.
        /// </summary>
        public static bool Ping(IPAddress address, int pingMaxCount, Action<string> progress)
        {
            Ping pingClient = new Ping();
            IPStatus status = IPStatus.Unknown;
            for (int i = 0; i < pingMaxCount; i++)
            {
                try
                {
                    PingReply reply = pingClient.Send(address, 1000);
                    status = reply.Status;
                    if (reply.Status == IPStatus.Success)
                        break;
                    else
                    {
                        // A reply that is not a success is reported, then a 500 ms pause comes
                        // before the next try.
                        progress.Invoke(string.Format("Ping error: {0}", reply.Status.ToString()));
                        System.Threading.Thread.Sleep(500);
                    }
                }
                catch (Exception ex)
                {
                    // An exception is reported and the next try starts at once, without the pause.
                    // Status keeps the value from the previous reply.
                    progress.Invoke(string.Format("Error when Ping: {0}", ex.Message));
                }
            }

            if (status != IPStatus.Success)
                return false;

            return true;

        }

        /// <summary>
        /// Runs arp -a for the address and parses its text output. Returns null when no matching
        /// line appears or the line does not have the expected shape.
        /// </summary>
        public static MacAddress FindMacAddressFromIp(IPAddress address)
        {
            MacAddress macAddress = new MacAddress();

            ProcessStartInfo p = new ProcessStartInfo();
            p.FileName = "arp";
            p.RedirectStandardInput = false;
            p.RedirectStandardOutput = true; // Read result from process
            p.Arguments = "-a " + address;
            p.UseShellExecute = false;
            p.CreateNoWindow = true;
            Process cmd = new Process();
            cmd = Process.Start(p);

            int index = -1;
            string result = "";
            // Reads line by line until the first whitespace-separated token, lowercased, equals
            // the address text. Reaching the end of the output returns null.
            while (index <= -1)
            {
                result = cmd.StandardOutput.ReadLine();
                if (result == null)
                    return null;
                index = result.Trim().ToLower().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() == address.ToString() ? 0 : -1;
                if (index > -1)
                    break;
            }
            cmd.WaitForExit();
            char[] sep = { ' ', '\t' };
            string[] arr = result.Trim().Split(sep, StringSplitOptions.RemoveEmptyEntries);
            // The matching line must have exactly three tokens, and the second one is split into
            // the six bytes.
            if (arr.Count() != 3)
                return null;
            char[] sep1 = { '-' };
            // Splitting on dashes must give six parts, each parsed as a hex byte, so "ff" becomes
            // 255. A part that is not hex makes byte.Parse throw.
            string[] addressHex = arr[1].Split(sep1, StringSplitOptions.RemoveEmptyEntries);
            if (addressHex.Count() != 6)
                return null;
            macAddress.A = byte.Parse(addressHex[0], System.Globalization.NumberStyles.HexNumber);
            macAddress.B = byte.Parse(addressHex[1], System.Globalization.NumberStyles.HexNumber);
            macAddress.C = byte.Parse(addressHex[2], System.Globalization.NumberStyles.HexNumber);
            macAddress.D = byte.Parse(addressHex[3], System.Globalization.NumberStyles.HexNumber);
            macAddress.E = byte.Parse(addressHex[4], System.Globalization.NumberStyles.HexNumber);
            macAddress.F = byte.Parse(addressHex[5], System.Globalization.NumberStyles.HexNumber);
            return macAddress;
        }
    }
}
