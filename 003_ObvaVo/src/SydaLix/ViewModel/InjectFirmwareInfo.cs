/*
 * Pairs a firmware file name with a flag that says whether to inject it. Version is read from the
 * file on every get by building a FirmwareFile, and setting FileName re-announces Version so
 * bindings re-read it.
 */
using System;

namespace ObvaVo.SydaLix.ViewModel
{
    public class InjectFirmwareInfo : BasicViewModel
    {
        private string _FileName { get; set; }
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; NotifyPropertyChanged("FileName"); NotifyPropertyChanged("Version"); }
        }
        public Version Version
        {
            get 
            {
                try
                {
                    FirmwareFile File = new FirmwareFile(FileName);
                    return File.FirmwareVersion;
                }
                catch (Exception)
                {
                    // Any failure while reading the file, such as a missing or unreadable file,
                    // gives version 0.0.0 instead of an exception.
                    return new Version(0, 0, 0);
                }
            }
        }
        private bool _Inject { get; set; }
        public bool Inject
        {
            get { return _Inject; }
            set { _Inject = value; NotifyPropertyChanged("Inject"); }
        }
        public InjectFirmwareInfo(string fileName)
        {
            FileName = fileName;
            // Each file starts unselected for injection.
            Inject = false;
        }
    }
}
