/*
 * Holds an editable description of a user-defined radio for a data-bound UI: a type name, extra
 * part numbers, sixteen numbered inputs and outputs, four switch-power slots and a flash-pattern
 * count. Each setter raises PropertyChanged so bound views refresh, and the nested item classes do
 * the same for their own fields. Part numbers are typed into NewValue, appended through the
 * AddNewPartNumber command and removed through RemoveItem. EnumSwitchPower converts between the
 * four slot checkboxes and one flags value. The static UniquePartNumber delegate must be assigned
 * before the first add, since AddNewPN calls it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;


namespace MultihopConfigurationTool
{
	public class UserDefinedRadio : INotifyPropertyChanged
	{
	    private string _RadioType;
		private int _NewValue;
		private int _NumberOfFlashPatterns;

		/// <summary>
		/// Shared by every instance; it receives the candidate part number, and a true result lets
		/// AddNewPN append it.
		/// </summary>
		public static Func<int, bool> UniquePartNumber { get; set; }
		public SimpleDelegateCommand RemoveItem { get; private set; }
		public SimpleDelegateCommand AddNewPartNumber { get; private set; }
		

		public UserDefinedRadio(string radioType)
	    {
	        RadioType = radioType;
	        Inputs = new List<NumberedInput>();
	        Outputs = new List<NumberedOutput>();
	        AvailableSwitchPower = new List<SwitchPowerAndBool>();
	        PartNumbers = new ObservableCollection<int>();

			NumberOfFlashPatterns = 0;

	        // IONumber is one-based while the list index is zero-based, so Inputs[0] reports 1 and
	        // Outputs[15] reports 16.
	        for (int i = 0; i < 16; i++)
	        {
	            Inputs.Add(new NumberedInput(i + 1));
	            Outputs.Add(new NumberedOutput(i + 1));
	        }

	        // Creates slots labelled SP1 to SP4 with ids 1 to 4; EnumSwitchPower finds slots by
	        // these ids, and its setter calls First() on each lookup, which throws if an id is
	        // absent.
	        for (int i = 0; i < 4; i++)
	        {
	            AvailableSwitchPower.Add(new SwitchPowerAndBool(string.Format("SP{0}", i + 1), i + 1));
	        }

	        AddNewPartNumber = new SimpleDelegateCommand((x) => AddNewPN(x));
			RemoveItem = new SimpleDelegateCommand((x)=>RemovePN(x));
	    }

	    public string RadioType
	    {
	        get { return _RadioType; }
	        set
	        {
                // A null or blank name is dropped, yet the change is still raised so a bound text
                // box re-reads and shows the stored name.
                if (string.IsNullOrWhiteSpace(value) == false)
                    _RadioType = value;
	            OnPropertyChanged("RadioType");
	        }
	    }

	    public ObservableCollection<int> PartNumbers { get; private set; }

	    public List<NumberedInput> Inputs { get; private set; }
	    public List<NumberedOutput> Outputs { get; private set; }
		public List<SwitchPowerAndBool> AvailableSwitchPower { get; private set; }
        
		/// <summary>
		/// The getter ORs in one flag per used slot, so with SP1 and SP3 checked it returns SP1 |
		/// SP3; slots with other ids are skipped.
		/// </summary>
		public SwitchPowerEnable EnumSwitchPower
		{
			get
			{
				SwitchPowerEnable result = SwitchPowerEnable.None;

				foreach (var x in AvailableSwitchPower)
				{
					switch (x.SP_ID)
					{
						case 1: if (x.Used)result |= SwitchPowerEnable.SP1; break;
						case 2: if (x.Used)result |= SwitchPowerEnable.SP2; break;
						case 3: if (x.Used)result |= SwitchPowerEnable.SP3; break;
						case 4: if (x.Used)result |= SwitchPowerEnable.SP4; break;
					}
				}

				return result;
			}
			// The setter only turns slots on: a flag missing from the value leaves that slot as it
			// was, so assigning None changes nothing.
			set
			{
				var sp1 = AvailableSwitchPower.Cast<SwitchPowerAndBool>().Where(x => x.SP_ID == 1);
				var sp2 = AvailableSwitchPower.Cast<SwitchPowerAndBool>().Where(x => x.SP_ID == 2);
				var sp3 = AvailableSwitchPower.Cast<SwitchPowerAndBool>().Where(x => x.SP_ID == 3);
				var sp4 = AvailableSwitchPower.Cast<SwitchPowerAndBool>().Where(x => x.SP_ID == 4);

				if (value.HasFlag(SwitchPowerEnable.SP1)) sp1.First().Used = true;
				if (value.HasFlag(SwitchPowerEnable.SP2)) sp2.First().Used = true; ;
				if (value.HasFlag(SwitchPowerEnable.SP3)) sp3.First().Used = true; ;
				if (value.HasFlag(SwitchPowerEnable.SP4)) sp4.First().Used = true; ;
			}
		}

		/// <summary>
		/// One input position; its type and analog temperature both start at None.
		/// </summary>
		public class NumberedInput : INotifyPropertyChanged
		{
			public NumberedInput(int number)
			{
				IONumber = number;
				InType = MHInput.InputType.None;
				Temperature = MHInput.AnalogTemp.None;
			}

			private MHInput.AnalogTemp _temp;
			public MHInput.AnalogTemp Temperature
			{
				get
				{
					return _temp;
				}
				set
				{
					_temp = value;
					OnPropertyChanged("Temperature");
				}
			}

			public int IONumber { get; private set; }

			private MHInput.InputType _it;
			public MHInput.InputType InType
			{
				get
				{
					return _it;
				}
				set
				{
					_it = value; OnPropertyChanged("InType");
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			protected void OnPropertyChanged([CallerMemberName]string name = "")
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// One output position; its type starts at None.
		/// </summary>
		public class NumberedOutput : INotifyPropertyChanged
		{
			public NumberedOutput(int number)
			{
				IONumber = number;
				OutputType = MHOutput.OutputType.None;
			}

			public int IONumber { get; private set; }

			private MHOutput.OutputType _ot;
			public MHOutput.OutputType OutputType
			{
				get
				{
					return _ot;
				}
				set
				{
					_ot = value; OnPropertyChanged("OutputType");
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			protected void OnPropertyChanged([CallerMemberName]string name = "")
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// SPNumber is the display label and SP_ID the numeric key that EnumSwitchPower matches
		/// against.
		/// </summary>
		public class SwitchPowerAndBool : INotifyPropertyChanged
		{
			public SwitchPowerAndBool(string name, int id)
			{
				SPNumber = name;
				SP_ID = id;
				Used = false;
			}

			public string SPNumber { get; private set; }
			public int SP_ID { get; private set; }

			private bool _Used;
			public bool Used
			{
				get
				{
					return _Used;
				}
				set
				{
					_Used = value; OnPropertyChanged("Used");
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			protected void OnPropertyChanged([CallerMemberName]string name = "")
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(name));
				}
			}
		}

	    public int NewValue
	    {
	        get { return _NewValue; }
	        set
	        {
	            _NewValue = value;
	            OnPropertyChanged("NewValue");
	        }
	    }

		public int NumberOfFlashPatterns
		{
			get { return _NumberOfFlashPatterns; }
			set 
			{
				// Values outside 0 to 12 are discarded but the event still fires, so entering 13
				// makes the view show the previous count again.
				if (value >= 0 && value <= 12)
				{
					_NumberOfFlashPatterns = value;
				}
				
				OnPropertyChanged("NumberOfFlashPatterns");
			}
		}

	    public void AddNewPN(object ignored)
	    {
	        // The command parameter is unused; the candidate comes from NewValue and is appended
	        // only when it is not a known radio part number and the shared delegate accepts it.
	        if (DX80MultiHopRadio.KnownRadioPartNumbers.Contains(NewValue) == false
	            && UniquePartNumber(NewValue))
	            PartNumbers.Add(NewValue);
	    }

		public void RemovePN(object toRemove)
		{
			// The command parameter arrives as object, so anything that is not an int, or not in
			// the list, is ignored.
			if (toRemove is int && PartNumbers.Contains((int)toRemove))
				PartNumbers.Remove((int)toRemove);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName]string name = "")
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) 
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
