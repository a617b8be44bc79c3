/*
 * Shows a log of strings in a list box and keeps it bounded: reading TransactionBuffer while it
 * holds more than MaxEntries items rebuilds it from the first half of that cap, reversed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MultihopConfigurationTool
{
	public partial class TransactionWatcher : Window
	{
		protected AsyncObservableCollection<string> _transactionBuffer;
		protected int _maxEntries;

		public int MaxEntries
		{
			get
			{
				return _maxEntries;
			}
			set
			{
				// Values of 1 or less, or above 65535, are ignored and the cap stays as it was.
				if (value > 1 && value <= 65535)
				{
					_maxEntries = value;
				}
			}
		}

		public AsyncObservableCollection<String> TransactionBuffer
		{
			get
			{
				if (_transactionBuffer.Count > _maxEntries)
				{
					// With the default cap of 6000, a 6001-item buffer becomes its first 3000
					// items in reverse order.
					var temp = _transactionBuffer.Take(_maxEntries / 2).Reverse<string>().ToList();
					_transactionBuffer.Clear();
					foreach (var str in temp)
					{
						_transactionBuffer.Add(str);
					}
				}

				return _transactionBuffer;
			}

			set
			{
				if (value != null)
				{
					_transactionBuffer = value;
				}
			}
		}

		#region Constructors
		public TransactionWatcher() : base()
		{
			InitializeComponent();
			// The log is handed in after construction, so the list takes it, trimmed, once shown.
			Loaded += (sender, e) => lbTransactions.ItemsSource = TransactionBuffer;
			TransactionBuffer = new AsyncObservableCollection<string>();
			MaxEntries = 6000;
		}
		#endregion
	}
}
