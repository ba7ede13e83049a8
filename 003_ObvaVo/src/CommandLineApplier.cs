/*
 * Lowercases every command-line argument once at construction and passes the lowered array to
 * SpiFileCreatorControl's firmware-file creation, so that code always receives lowercase
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ObvaVo.UI;

namespace ObvaVo
{
    /// <summary>
    /// Apply ObvaVo operation using the command line
    /// </summary>
    public class CommandLineApplier
    {
        private string[] Args
        {
            get;
            set;
        }

        public CommandLineApplier(string[] args)
        {
            List<string> formattedArgs = new List<string>();
            // A null element here throws NullReferenceException from ToLower.
            Array.ForEach(args, item => formattedArgs.Add(item.ToLower()));
            this.Args = formattedArgs.ToArray();
        }

        public void Apply()
        {
            SpiFileCreatorControl.CreateFirmwareFileFromCommandLineV2(this.Args);
        }
    }
}
