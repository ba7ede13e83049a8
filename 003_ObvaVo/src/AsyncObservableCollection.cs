using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace ObvaVo
{
    /// <summary>
    /// An ObservableCollection that can be changed from any thread: its events are raised on the
    /// synchronization context it was created on (the UI thread), when there is one.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _SynchronizationContext = SynchronizationContext.Current;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list)
            : base(list)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_SynchronizationContext == null || SynchronizationContext.Current == _SynchronizationContext)
                base.OnCollectionChanged(e);
            else
                _SynchronizationContext.Send(state => base.OnCollectionChanged(e), null);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_SynchronizationContext == null || SynchronizationContext.Current == _SynchronizationContext)
                base.OnPropertyChanged(e);
            else
                _SynchronizationContext.Send(state => base.OnPropertyChanged(e), null);
        }
    }
}
