/*
 * Console front end that echoes its arguments, then passes the first one, trimmed and
 * case-insensitive, to S19Helper. That call either turns an S19 file into an MCF script or checks
 * an MCF file's checksum. Wrong argument counts, unknown commands, parse failures and any
 * exception from the helper all land in one catch block, which prints the message followed by the
 * usage text.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;

namespace FreescaleHelper
{
    [StandardModule]
    internal sealed class FreescaleHelper
    {

        /// <summary>
        /// Main entry point for the console application.
        /// </summary>
        [STAThread]
        public static void Main(string[] straArgs)
        {
            try
            {
                // Output the application title.
                Console.WriteLine("");
                Console.WriteLine(" Freescale Helper command and parameters:");
                Console.WriteLine("");

                // Output the application parameters.
                string[] fromLast = straArgs;
                // Echo every argument as received; the trimming here is for display only, since
                // the file paths are later passed to S19Helper untrimmed.
                for (int i = 0, loopTo = fromLast.Length - 1; i <= loopTo; i++)
                {
                    string strArg = fromLast[i];
                    Console.WriteLine("    " + strArg.Trim());
                }
                Console.WriteLine("");

                // Display program usage.
                if (straArgs.Length == 0)
                    throw new Exception("Invalid number of arguments.");

                // Read command
                string strCommand = straArgs[0].Trim().ToUpper();
                // Each case guard is a plain string comparison against the upper-cased command, so
                // "generatemcf" and "GenerateMcf" both match.
                switch (strCommand)
                {
                    case var @case when @case == "GENERATEMCF":
                        {
                            if (straArgs.Length == 3)
                            {
                                // Three arguments means no version was given, so product, major
                                // and minor default to 0xFF and the build number to 0xFFFF.
                                S19Helper.GenerateMcfFileFromS19File(straArgs[1], straArgs[2], 255, 255, 255, 65535);
                            }
                            else if (straArgs.Length == 7)
                            {
                                // Version fields are hex without a prefix, so "1A" gives 26; a
                                // value too large for its type, such as "100" for a byte, throws
                                // OverflowException and ends in the usage output.
                                S19Helper.GenerateMcfFileFromS19File(straArgs[1], straArgs[2], byte.Parse(straArgs[3], System.Globalization.NumberStyles.HexNumber),
                                    byte.Parse(straArgs[4], System.Globalization.NumberStyles.HexNumber),
                                    byte.Parse(straArgs[5], System.Globalization.NumberStyles.HexNumber),
                                    ushort.Parse(straArgs[6], System.Globalization.NumberStyles.HexNumber));
                            }
                            else
                                throw new Exception("Invalid number of arguments.");
                            Console.WriteLine(" File " + straArgs[2] + " successfully generated.");
                            break;
                        }

                    case var case1 when case1 == "VALIDATEMCF":
                        {
                            if (straArgs.Length != 2)
                                throw new Exception("Invalid number of arguments.");
                            // False covers both a checksum mismatch and a file with no CHECKSUM
                            // line; an unreadable file throws instead and reaches the catch block.
                            if (S19Helper.ValidateMcfFile(straArgs[1]))
                                Console.WriteLine(" File " + straArgs[1] + " successfully validated.");
                            else
                                Console.WriteLine(" File " + straArgs[1] + " is corrupted.");
                            break;
                        }

                    default:
                        {
                            throw new Exception("Unsupported command.");
                        }
                }

                Console.WriteLine("");
            }
            catch (Exception ex)
            {
                // Output the error.
                Console.WriteLine(" FreescaleHelper Error :");
                Console.WriteLine("");
                // The message carries each wrapper's prefix, e.g. a bad S19 record prints
                // "ProcessS19File Error : LoadFromString Error : Checksum mismatch in record at
                // address 0x8000.".
                Console.WriteLine("    " + ex.Message);
                Console.WriteLine("");
                Console.WriteLine(" Freescale Helper Usage :");
                Console.WriteLine("");
                Console.WriteLine("    Generate Mcf file from S19 file :");
                Console.WriteLine("");
                Console.WriteLine("       FreescaleHelper GenerateMcf \"S19FilePath\" \"McfFilePath\"");
                Console.WriteLine("       FreescaleHelper GenerateMcf \"S19FilePath\" \"McfFilePath\" Product Major Minor Build");
                Console.WriteLine("");
                Console.WriteLine("    Validate Mcf file :");
                Console.WriteLine("");
                Console.WriteLine("       FreescaleHelper ValidateMcf \"McfFilePath\"");
                Console.WriteLine("");
            }
        }

    }
}
