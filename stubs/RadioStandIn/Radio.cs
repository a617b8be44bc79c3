// Stands in for one radio's registers: its addresses, role, model and holding registers, kept as
// README's register table lists them (the stand-in's own copy of that table).
using System.Collections.Generic;

namespace RadioStandIn
{
    /// <summary>
    /// Keeps one radio's holding registers in a dictionary: the constructor adds every held range
    /// as zero, then sets model, role, slave ID, the two addresses and the default parameters.
    /// Holds says whether a register exists. Read and Write send the sixteen slots from 101 through
    /// the remap table at 6201. Writing 7020 restores what its flag bits name and then clears it.
    /// Writing 1 at offset 42 or 45 of a 50-register block from 1000 copies the two registers
    /// before it into offsets 46 and 47.
    /// </summary>
    public class Radio
    {
        public const ushort TimeSlice = 6000;
        public const ushort FlashPatterns = 6100;
        public const ushort RemapTable = 6201;
        public const ushort FirstRemapSlot = 101;
        public const ushort Model = 7000;
        public const ushort Role = 7010;
        public const ushort DeviceAddressRegister = 7011;
        public const ushort ParentAddress = 7012;
        public const ushort SlaveIDRegister = 7013;
        public const ushort Reset = 7020;

        private const ushort DefaultIOConfig = 1, DefaultSystemParams = 2, InitFromSerial = 4;

        /// <summary>
        /// The ranges of registers a radio holds; any other register is answered with an exception.
        /// </summary>
        private static readonly (int First, int Last)[] Held =
        {
            (1, 16), (101, 116), (1000, 1799), (2000, 2799), (3000, 3319), (3600, 4099), (6000, 6299), (7000, 7000), (7010, 7013), (7020, 7020),
        };

        private static readonly (int First, int Last)[] IOConfig = { (1000, 1799), (2000, 2799), (3000, 3319), (3600, 4099) };

        private readonly Dictionary<ushort, ushort> _registers = new Dictionary<ushort, ushort>();
        private readonly ushort _addressFromSerial;
        private readonly ushort _parentFromSerial;

        public Radio(ushort slaveID, ushort deviceAddress, ushort parentAddress, ushort role, ushort model)
        {
            foreach (var range in Held)
            {
                for (int r = range.First; r <= range.Last; r++)
                {
                    _registers[(ushort)r] = 0;
                }
            }
            _addressFromSerial = deviceAddress;
            _parentFromSerial = parentAddress;
            _registers[Model] = model;
            _registers[Role] = role;
            _registers[SlaveIDRegister] = slaveID;
            _registers[DeviceAddressRegister] = deviceAddress;
            _registers[ParentAddress] = parentAddress;
            DefaultParameters();
        }

        public ushort SlaveID
        {
            get { return _registers[SlaveIDRegister]; }
            set { _registers[SlaveIDRegister] = value; }
        }

        public ushort DeviceAddress
        {
            get { return _registers[DeviceAddressRegister]; }
        }

        public bool Holds(ushort register)
        {
            return _registers.ContainsKey(register);
        }

        /// <summary>
        /// A remap slot shows the register its table entry names.
        /// </summary>
        public ushort Read(ushort register)
        {
            if (register >= FirstRemapSlot && register < FirstRemapSlot + 16)
            {
                ushort target = _registers[(ushort)(RemapTable + register - FirstRemapSlot)];
                return Holds(target) ? _registers[target] : (ushort)0;
            }
            return _registers[register];
        }

        /// <summary>
        /// Stores the value and carries out what writing that register asks for: a remap slot
        /// writes through, the reset register restores what its flags name, and a counter preset
        /// loads its input's counter.
        /// </summary>
        public void Write(ushort register, ushort value)
        {
            if (register >= FirstRemapSlot && register < FirstRemapSlot + 16)
            {
                ushort target = _registers[(ushort)(RemapTable + register - FirstRemapSlot)];
                if (Holds(target) && (target < FirstRemapSlot || target >= FirstRemapSlot + 16))
                {
                    Write(target, value);
                }
                return;
            }
            _registers[register] = value;
            if (register == Reset)
            {
                Restore(value);
                _registers[Reset] = 0;
            }
            else if (register >= 1000 && register < 1800)
            {
                ushort block = (ushort)(1000 + (register - 1000) / 50 * 50);
                int offset = register - block;
                if ((offset == 42 || offset == 45) && value == 1)
                {
                    // the discrete (40, 41) or universal (43, 44) counter takes its preset on its load command
                    _registers[(ushort)(block + 46)] = _registers[(ushort)(register - 2)];
                    _registers[(ushort)(block + 47)] = _registers[(ushort)(register - 1)];
                    _registers[register] = 0;
                }
            }
        }

        private void Restore(ushort flags)
        {
            if ((flags & DefaultIOConfig) != 0)
            {
                foreach (var range in IOConfig)
                {
                    for (int r = range.First; r <= range.Last; r++)
                    {
                        _registers[(ushort)r] = 0;
                    }
                }
            }
            if ((flags & DefaultSystemParams) != 0)
            {
                DefaultParameters();
            }
            if ((flags & InitFromSerial) != 0)
            {
                _registers[DeviceAddressRegister] = _addressFromSerial;
                _registers[ParentAddress] = _parentFromSerial;
            }
        }

        private void DefaultParameters()
        {
            _registers[TimeSlice] = 40;
            for (int r = FlashPatterns; r < RemapTable; r++)
            {
                _registers[(ushort)r] = 0;
            }
            for (int i = 0; i < 16; i++)
            {
                _registers[(ushort)(RemapTable + i)] = (ushort)(i + 1);
            }
        }
    }
}
