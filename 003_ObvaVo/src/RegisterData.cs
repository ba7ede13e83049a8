using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ObvaVo.Scripts;

namespace ObvaVo
{
    public class RegisterData
    {
        public string Name { get; set; }
        public string Description { get; set; }

        // Data
        HardwareComponent Component { get; set; }
        public Int32 ComponentAddressOverride { get; set; }
        public Int32 ComponentInterfaceOverride { get; set; }
        public Int32 IoCardIndexOverride { get; set; }

        public Dictionary<Int32, string> BitsDescription { get; set; }

        public Int32 Address { get; set; }
        public Int32 AddressSize { get; set; }
        public Int32 AddressIncrement { get; set; }

        public Int32 Value { get; set; }
        public Int32 ValueSize { get; set; }

        public RegisterData(HardwareComponent hardwareComponent, RegisterInfo info)
        {
            // A size of zero is treated as one register, so ValueSize below is never zero from
            // this path.
            if (info.size == 0)
                info.size = 1;

            Name = info.Name;
            Description = info.Label;
            Component = hardwareComponent;
            // Address text is parsed as hex with no prefix; a non-hex string throws here.
            Address = Int32.Parse(info.Address, System.Globalization.NumberStyles.HexNumber);
            AddressIncrement = 1;
            // Two hex digits per byte: an address string "1A2B" gives AddressSize 2.
            AddressSize = info.Address.Count()/2;

            ComponentAddressOverride = Component.ComponentAddress;
            ComponentInterfaceOverride = Component.ComponentInterface;
            IoCardIndexOverride = Component.SubComponentId;
            Value = 0;
            // Bytes to read or write: register data size times the register count, e.g. 2 x 4 = 8.
            ValueSize = Component.RegisterDataSize * info.size;

            // Only bits 0 to 7 get descriptions, whatever ValueSize is.
            BitsDescription = new Dictionary<int, string>() {
                {0, info.Bit0},{1, info.Bit1},{2, info.Bit2},{3, info.Bit3}
                ,{4, info.Bit4},{5, info.Bit5},{6, info.Bit6},{7, info.Bit7}
            };
        }

        /// <summary>
        /// Unlike the RegisterInfo constructor, increment and address size come from the component.
        /// </summary>
        public RegisterData(string name, string description, HardwareComponent component, int address, Dictionary<Int32, string> bitsDescription)
        {
            Name = name;
            Description = description;
            Component = component;
            Address = address;
            AddressIncrement = component.AddressIncrement;
            AddressSize = component.RegisterAddressSize;
            ComponentAddressOverride = component.ComponentAddress;
            ComponentInterfaceOverride = component.ComponentInterface;
            IoCardIndexOverride = component.SubComponentId;
            Value = 0;
            ValueSize = component.RegisterDataSize;
            BitsDescription = bitsDescription;
        }

        /// <summary>
        /// Reads ValueSize bytes at Address into Value; on an empty reply Value keeps its old
        /// content.
        /// </summary>
        public void Get(LandeNex product, BackgroundWorker worker)
        {
            if (!Component.IsCommandSupported(typeof(MultiRegisterCommand)))
            {
                worker.ReportLog("USB", LogEntryStatus.Warning, "Command Write is not supported");
                return;
            }

            // The address is cut to 16 bits, so addresses above 0x7FFF wrap to negative.
            MultiRegisterCommand multiRegister = MultiRegisterCommand.CreateReadCommand(product, Component, (Int16)Address, ValueSize, null);
            // The override attributes are set after creation so they replace the component's own
            // routing.
            multiRegister.Attributes["interface"] = ComponentInterfaceOverride;
            multiRegister.Attributes["component"] = ComponentAddressOverride;
            multiRegister.Attributes["externalComponentId"] = IoCardIndexOverride;
            multiRegister.Run(worker);

            if (multiRegister.Data != null && multiRegister.Data.Count() > 0)
                Value = ConversionHelper.BytesToInt32(multiRegister.Data.ToArray());
        }

        public void Set(LandeNex product, BackgroundWorker worker)
        {
            if (!Component.IsCommandSupported(typeof(MultiRegisterCommand)))
            {
                worker.ReportLog("USB", LogEntryStatus.Warning, "Command Write is not supported");
                return;
            }

            // "X8" always yields four bytes, most significant first.
            byte[] Bytes = ConversionHelper.StringNoSpaceToByteArray(Value.ToString("X8")).ToArray();
            List<byte> theBytesWeNeed = new List<byte>();

            // Get the right amount of bytes for the data register size
            for(int i=(Bytes.Count()-ValueSize);i<Bytes.Count();i++)
            {
                theBytesWeNeed.Add(Bytes[i]);
            }

            MultiRegisterCommand multiRegister = MultiRegisterCommand.CreateWriteCommand(product, Component, (Int16)Address, theBytesWeNeed.ToArray(), null);
            multiRegister.Attributes["interface"] = ComponentInterfaceOverride;
            multiRegister.Attributes["component"] = ComponentAddressOverride;
            multiRegister.Attributes["externalComponentId"] = IoCardIndexOverride;
            multiRegister.Run(worker);
        }
    }
}
