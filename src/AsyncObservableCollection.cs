using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// An observable collection that may be changed from any thread: its events are raised on the
    /// thread that created it, so bound views are only told of changes on their own thread.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_context == null || SynchronizationContext.Current == _context)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                _context.Send(_ => base.OnCollectionChanged(e), null);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_context == null || SynchronizationContext.Current == _context)
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                _context.Send(_ => base.OnPropertyChanged(e), null);
            }
        }
    }
}
