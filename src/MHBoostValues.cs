/*
 * Converts boost voltages to register values and back, using one table of voltage-to-register
 * pairs. The static constructor builds that table, inverts it into a reverse lookup, and takes the
 * off, first-on and maximum points from its keys. Both conversion methods need those derived
 * values, so they all depend on the constructor having run first. Inputs with no exact table entry
 * are snapped to a table entry. When the DXM100x1 flag is set, both methods skip the table and
 * treat the value as a two-state setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MultihopConfigurationTool
{
    public static class MHBoostValues
    {
        public static int[] DXM100x1SPValues { get; private set; }

        /// <summary>
        /// Register values fall as voltage rises: 0 V (off) maps to 255 and 24 V maps to 3.
        /// </summary>
        public static Dictionary<int, ushort> VoltageToRegisterValue { get; private set; }

        public static int Off_Voltage { get; private set; }
        public static int First_On { get; private set; }
        public static int DXM100x1_FirstOn { get; private set; }
        public static int DXM100x1_Max_Voltage { get; private set; }

        public static int Max_Voltage { get; private set; }

        /// <summary>
        /// Reverse lookup filled by the constructor. UshortVoltage relies on it holding exactly one
        /// entry per register value.
        /// </summary>
        public static Dictionary<ushort, int> RegisterValueToVoltage { get; private set; }

        public static ushort Off_RegisterValue { get; private set; }
        public static ushort First_On_RegisterValue { get; private set; }
        public static ushort Max_RegisterValue { get; private set; }

        static MHBoostValues()
        {
            DXM100x1SPValues = new int[] { 5, 16 };

            DXM100x1_FirstOn = 5;
            DXM100x1_Max_Voltage = 16;

            VoltageToRegisterValue = new Dictionary<int, ushort>()
            {
                {0, 255},
                {5, 204},
                {6, 158},
                {7, 125},
                {8, 100},
                {9, 82},
                {10, 69},
                {11, 59},
                {12, 51},
                {13, 44},
                {14, 38},
                {15, 32},
                {16, 27},
                {17, 22},
                {18, 18},
                {19, 15},
                {20, 12},
                {21, 10},
                {22, 8},
                {23, 6},
                {24, 3}
            };

            RegisterValueToVoltage = new Dictionary<ushort, int>();
            // Add throws on a repeated key, so every register value in the table must be distinct
            // for the inversion to succeed.
            foreach (var voltage in VoltageToRegisterValue.Keys.ToList())
            {
                RegisterValueToVoltage.Add(VoltageToRegisterValue[voltage], voltage);
            }

            Off_Voltage = VoltageToRegisterValue.Keys.ToList().Min();
            var list = VoltageToRegisterValue.Keys.ToList();
            list.Sort();
            // First_On is the smallest key above zero. With the table as shown, 0 is skipped and
            // First_On is 5. Take(1).First() throws if no key is positive.
            var lessThanOrEqualTo0 = list.TakeWhile(x => x <= 0).ToList();
            First_On = list.Skip(lessThanOrEqualTo0.Count()).Take(1).First();
            Max_Voltage = VoltageToRegisterValue.Keys.ToList().Max();


            Off_RegisterValue = VoltageToRegisterValue[Off_Voltage];
            First_On_RegisterValue = VoltageToRegisterValue[First_On];
            Max_RegisterValue = VoltageToRegisterValue[Max_Voltage];
        }

        public static ushort VoltageToUshort(int voltage, bool IsDXM100x1 = false)
        {
            ushort value = 0;
            if(!IsDXM100x1)
            { 
                // Out-of-range voltages are clamped to an end of the table, for example -1 becomes
                // 0 (255) and 30 becomes 24 (3). An in-range gap such as 3 becomes First_On,
                // giving 204.
                if (!VoltageToRegisterValue.ContainsKey(voltage))//not exact value, so round it
                {
                    if (voltage < Off_Voltage)
                    {
                        voltage = Off_Voltage;
                    }
                    else if (voltage > Max_Voltage)
                    {
                        voltage = Max_Voltage;
                    }
                    else
                    {
                        voltage = First_On;
                    }
                }
                value = VoltageToRegisterValue[voltage];
            }
            else
            {
                // Only exactly 5 gives 0. Every other voltage, including 16, gives 1.
                if(voltage == 5)//on
                {
                    value = 0;
                }
                else //off and turns into 5V
                {
                    value = 1;
                }
            }
            return value;
        }

        public static int UshortVoltage(ushort readValue, bool IsDXM100x1 = false)
        {
            int voltageValue = 0;
            if(!IsDXM100x1)
            { 
                if (!(RegisterValueToVoltage.ContainsKey(readValue)))//not exact value, so round it
                {
                    bool assigned = false;
                    // Because register values run opposite to voltage, anything above 255 clamps
                    // to 0 V and anything below 3 clamps to 24 V.
                    if (readValue > Off_RegisterValue)
                    {
                        readValue = Off_RegisterValue;
                        assigned = true;
                    }
                    else if (readValue < Max_RegisterValue)
                    {
                        readValue = Max_RegisterValue;
                        assigned = true;
                    }
                    if (!assigned)
                    {
                        // The input snaps to the largest table register value below it. For
                        // example, 90 takes 82 and reads back as 9 V.
                        var list = RegisterValueToVoltage.Keys.ToList().Where(x => x < readValue).ToList();
                        list.Sort();
                        var rounded = list.Last();
                        if (rounded > Off_RegisterValue && rounded < First_On_RegisterValue)
                        {
                            readValue = First_On_RegisterValue;
                        }
                        else
                        {
                            readValue = rounded;
                        }
                    }
                                     
                    
                }
                voltageValue = RegisterValueToVoltage[readValue];
            }
            else
            {
                // A read of 0 means 5 V and any nonzero read means 16 V, which mirrors the 0/1
                // written by VoltageToUshort.
                voltageValue = 5;
                if (readValue > 0)
                {
                    voltageValue = 16;
                }
            }
            return voltageValue;
        }
       
    }
}
