/*
 * Exposes the options of an internal RS-232 module as typed properties, mapping enable, baud rate,
 * stop bits and hardware flow control onto bit fields of one device register reached through
 * MicroControllerCommand. The getters read their field with a mask and post the shared localLog
 * text to the product logger. The setters write the masked field and then read the whole register
 * back into Product.Eeprom.FpgaConfig.Rs232Config, so the cached configuration follows the device.
 * Every property returns a default or does nothing when FpgaConfig is null, without touching the
 * register. Static dictionaries pair each enum value with display text.
 */
using System;
using System.Collections.Generic;

namespace ObvaVo
{
    public class Rs232
    {
        /// <summary>
        /// One register holds every RS-232 option bit, so each property reads or writes only its
        /// own mask within this address.
        /// </summary>
        private const Int16 RS232_REG_DATA = 0x797;                         // interne-RS232-Modul-DATA-Register

        /// <summary>
        /// The enable bit is inverted: a cleared bit means on and a set bit (0b100) means off,
        /// which is why IsEnabled compares the masked value with 0.
        /// </summary>
        private const byte RS232_DATA_ENABLE_MSK = 0b100;                   // Einschalten des internen RS232
        private const byte RS232_DATA_ENABLE_VAL_ON = 0b000;
        private const byte RS232_DATA_ENABLE_VAL_OFF = 0b100;

        /// <summary>
        /// The baud rate is a three-bit field in bits 5 to 7 with eight codes; for example 115200
        /// is 0b110 &lt;&lt; 5 = 0xC0 = 192.
        /// </summary>
        private const byte RS232_DATA_BAUDRATE_MSK = 0b11100000;
        private const byte RS232_DATA_BAUDRATE_VAL_2400 = 0b000 << 5;
        private const byte RS232_DATA_BAUDRATE_VAL_4800 = 0b001 << 5;
        private const byte RS232_DATA_BAUDRATE_VAL_9600 = 0b010 << 5;
        private const byte RS232_DATA_BAUDRATE_VAL_19200 = 0b011 << 5;
        private const byte RS232_DATA_BAUDRATE_VAL_38400 = 0b100 << 5;
        private const byte RS232_DATA_BAUDRATE_VAL_57600 = 0b101 << 5;
        private const byte RS232_DATA_BAUDRATE_VAL_115200 = 0b110 << 5;
        private const byte RS232_DATA_BAUDRATE_VAL_230400 = 0b111 << 5;
        /// <summary>
        /// The enum values already sit at the field's bit position, so the setters pass (byte)value
        /// straight to SetRegisterValueMask and the getters cast the masked read back to the enum
        /// without shifting; all eight three-bit patterns have a name.
        /// </summary>
        public enum EBaudRate : int { BR_2400 = 0b000 << 5, BR_4800 = 0b001 << 5, BR_9600 = 0b010 << 5, BR_19200 = 0b011 << 5, BR_38400 = 0b100 << 5, BR_57600 = 0b101 << 5, BR_115200 = 0b110 << 5, BR_230400 = 0b111 << 5 }
        
        /// <summary>
        /// The stop-bit count is the single bit 4, so two stop bits is 0x10 and one stop bit is 0.
        /// </summary>
        private const byte RS232_DATA_STOPBIT_MSK = 0b10000;
        private const byte RS232_DATA_STOPBIT_VAL_1 = 0b000 << 4;
        private const byte RS232_DATA_STOPBIT_VAL_2 = 0b001 << 4;
        public enum EStopBit : int { StopBit_1 = 0b000 << 4, StopBit_2 = 0b001 << 4 }

        /// <summary>
        /// Hardware flow control is bit 0, where 1 means on.
        /// </summary>
        private const byte RS232_DATA_HARDWAREFLOW_MSK = 0b1;
        private const byte RS232_DATA_HARDWAREFLOW_VAL_OFF = 0b0;
        private const byte RS232_DATA_HARDWAREFLOW_VAL_ON = 0b1;
        public enum EHardwareFlow : int { Off = 0b0, On = 0b1 }

        public bool IsEnabled
        {
            get
            {
                // Without an FPGA configuration the module reports disabled and the register is
                // not read.
                if (Product.Eeprom.FpgaConfig == null) return false;

                // Get the current sending state
                bool val = MicroControllerCommand.GetRegisterValueMask(Product, RS232_REG_DATA, RS232_DATA_ENABLE_MSK, ref localLog) == 0;
                // localLog is passed by ref and carries whatever the register call left in it; it
                // is logged with status Ok whatever that text says.
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);

                return val;
            }
            set
            {
                // Without an FPGA configuration the write is silently dropped; otherwise the whole
                // register is read back after the write so Rs232Config holds the full byte,
                // including the other option bits.
                if (Product.Eeprom.FpgaConfig == null) return;
                
                // Set the sending state
                MicroControllerCommand.SetRegisterValueMask(Product, RS232_REG_DATA, RS232_DATA_ENABLE_MSK, ref localLog, (value ? RS232_DATA_ENABLE_VAL_ON : RS232_DATA_ENABLE_VAL_OFF));
                // Update the FPGA configuration
                Product.Eeprom.FpgaConfig.Rs232Config = MicroControllerCommand.GetRegisterValue(Product, RS232_REG_DATA, ref localLog);
            }
        }

        /// <summary>
        /// Both the property and the public field return the same static dictionary instance, keyed
        /// by the in-register enum values with the rate as display text.
        /// </summary>
        public static Dictionary<EBaudRate, string> BaudRates { get { return BaudRateDictionary; } }
        public static Dictionary<EBaudRate, string> BaudRateDictionary = new Dictionary<EBaudRate, string>()
        {
            { EBaudRate.BR_2400, "2400" },
            { EBaudRate.BR_4800, "4800" },
            { EBaudRate.BR_9600, "9600" },
            { EBaudRate.BR_19200, "19200" },
            { EBaudRate.BR_38400, "38400" },
            { EBaudRate.BR_57600, "57600" },
            { EBaudRate.BR_115200, "115200" },
            { EBaudRate.BR_230400, "230400" }
        };

        public EBaudRate BaudRate
        {
            get
            {
                // Without an FPGA configuration 9600 is reported as the default and no register is
                // read.
                if (Product.Eeprom.FpgaConfig == null) return EBaudRate.BR_9600;

                // Get the selected baud rate
                EBaudRate val = (EBaudRate)MicroControllerCommand.GetRegisterValueMask(Product, RS232_REG_DATA, RS232_DATA_BAUDRATE_MSK, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
                
                return val;
            }
            set
            {
                if (Product.Eeprom.FpgaConfig == null) return;

                // Set the selected baud rate
                MicroControllerCommand.SetRegisterValueMask(Product, RS232_REG_DATA, RS232_DATA_BAUDRATE_MSK, ref localLog, (byte)value);
                // The log is posted once after the write and again after the read-back, so
                // localLog is logged twice per assignment.
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
                // Update the FPGA configuration
                Product.Eeprom.FpgaConfig.Rs232Config = MicroControllerCommand.GetRegisterValue(Product, RS232_REG_DATA, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// Display texts for the two stop-bit settings, shared the same way as the baud-rate
        /// dictionary.
        /// </summary>
        public static Dictionary<EStopBit, string> StopBits { get { return StopBitDictionary; } }
        public static Dictionary<EStopBit, string> StopBitDictionary = new Dictionary<EStopBit, string>()
        {
            { EStopBit.StopBit_1, "1" },
            { EStopBit.StopBit_2, "2" }
        };

        public EStopBit StopBit
        {
            get
            {
                // Returning 0 gives StopBit_1, the value whose field bits are cleared.
                if (Product.Eeprom.FpgaConfig == null) return 0;

                // Get the selected stop bit
                EStopBit val = (EStopBit)MicroControllerCommand.GetRegisterValueMask(Product, RS232_REG_DATA, RS232_DATA_STOPBIT_MSK, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
                
                return val;
            }
            set
            {
                if (Product.Eeprom.FpgaConfig == null) return;

                // Set the selected stop bit
                MicroControllerCommand.SetRegisterValueMask(Product, RS232_REG_DATA, RS232_DATA_STOPBIT_MSK, ref localLog, (byte)value);
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
                // Update the FPGA configuration
                Product.Eeprom.FpgaConfig.Rs232Config = MicroControllerCommand.GetRegisterValue(Product, RS232_REG_DATA, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// Display texts for the flow-control states; the property and the field return the same
        /// dictionary.
        /// </summary>
        public static Dictionary<EHardwareFlow, string> HardwareFlows { get { return HardwareFlowDictionary; } }
        public static Dictionary<EHardwareFlow, string> HardwareFlowDictionary = new Dictionary<EHardwareFlow, string>()
        {
            { EHardwareFlow.Off, "Off" },
            { EHardwareFlow.On, "On" }
        };

        public EHardwareFlow HardwareFlow 
        { 
            get
            {
                // Returning 0 gives EHardwareFlow.Off when there is no FPGA configuration.
                if (Product.Eeprom.FpgaConfig == null) return 0;

                // Get the hardware flow control state
                EHardwareFlow val = (EHardwareFlow)MicroControllerCommand.GetRegisterValueMask(Product, RS232_REG_DATA, RS232_DATA_HARDWAREFLOW_MSK, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
                
                return val;
            }
            set
            {
                if (Product.Eeprom.FpgaConfig == null) return;

                // Set the hardware low control state
                MicroControllerCommand.SetRegisterValueMask(Product, RS232_REG_DATA, RS232_DATA_HARDWAREFLOW_MSK, ref localLog, (byte)value);
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
                // Update the FPGA configuration
                Product.Eeprom.FpgaConfig.Rs232Config = MicroControllerCommand.GetRegisterValue(Product, RS232_REG_DATA, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("USB-AUX-RS-232", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// Eight consecutive byte registers from 0x780 to 0x787, one per serial-number character.
        /// </summary>
        private const Int16 RS232_REG_SERIALNUMBER_0 = 0x780;
        private const Int16 RS232_REG_SERIALNUMBER_1 = 0x781;
        private const Int16 RS232_REG_SERIALNUMBER_2 = 0x782;
        private const Int16 RS232_REG_SERIALNUMBER_3 = 0x783;
        private const Int16 RS232_REG_SERIALNUMBER_4 = 0x784;
        private const Int16 RS232_REG_SERIALNUMBER_5 = 0x785;
        private const Int16 RS232_REG_SERIALNUMBER_6 = 0x786;
        private const Int16 RS232_REG_SERIALNUMBER_7 = 0x787;               // 8Byte der zu speichernden SerialNumber (ASCII-CODE)

        public string SerialNumber
        {
            get
            {
                // An empty string stands in for the serial number when there is no FPGA
                // configuration.
                if (Product.Eeprom.FpgaConfig == null) return "";
                // Reads the cached Rs232SerialNumber bytes from FpgaConfig, not the device
                // registers, and turns them into text without separating spaces.
                return ObvaVo.ConversionHelper.BytesArrayToStringNoSpace(Product.Eeprom.FpgaConfig.Rs232SerialNumber);
            }
            set
            {
                if (Product.Eeprom.FpgaConfig == null) return;
                // The text is converted with the matching StringNoSpaceToByteArray helper, and
                // storing the bytes is left to FpgaConfig.SetSerialNumber.
                byte[] valBytes = ConversionHelper.StringNoSpaceToByteArray(value);
                Product.Eeprom.FpgaConfig.SetSerialNumber(valBytes);
            }
        }
        // =================================================================================================================================

        /**
         * Indicates the LandeNex
         */  
        protected LandeNex Product { get; set; }
    
        /**
         * Local Log-variable
         */  
        private string localLog = "";
  

        /**
          * Konstruktor
          * =================================================================================================================================
          */
        public Rs232(LandeNex product)
        {          
            // Variable als global definieren
            this.Product = product;
        }
    }
}
