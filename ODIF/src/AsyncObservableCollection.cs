using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace ODIF
{
    /// <summary>
    /// Provides a dynamic data collection that provides notifications when items get added, removed, or when the whole list is refreshed.
    /// </summary>
    [Serializable()]
    [DebuggerDisplay("Count = {Count}")]
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Captures the creating thread's context, and notifications are marshalled back to it. On
        /// a thread without a context this is null, and notifications are raised on the calling
        /// thread.
        /// </summary>
        private SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public AsyncObservableCollection()
            : base()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list)
            : base(list)
        {
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> PreviewRemove;

        #region Overrides

        /// <summary>
        /// Hides Remove rather than overriding it, so PreviewRemove fires only when called through
        /// this type, not through a Collection&lt;T&gt; or IList reference. The preview runs
        /// synchronously before the item leaves, so handlers still find it at its index.
        /// </summary>
        public new void Remove(T item)
        {
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                    // Raise the PreviewRemove event on the current thread
                    RaisePreviewRemove(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, this.IndexOf(item)));
              
            }
            else if (_synchronizationContext != null)
            {
                    // Send the PreviewRemove event to the creator thread
                    _synchronizationContext.Send(RaisePreviewRemove, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, this.IndexOf(item)));
            }
            else
            {
                    RaisePreviewRemove(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, this.IndexOf(item)));
            }
            // The removal happens whether or not a preview was raised.
            base.Remove(item);
        }




        /// <summary>
        /// Raises the CollectionChanged event on the creator thread
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // From another thread the event is sent synchronously, so the caller blocks until the
            // creator thread's handlers have finished.
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                // Execute the CollectionChanged event on the current thread
                RaiseCollectionChanged(e);
            }
            else
            {
                if (_synchronizationContext != null)
                {
                    // Send the CollectionChanged event to the creator thread
                    _synchronizationContext.Send(RaiseCollectionChanged, e);
                }
                else
                {
                    RaiseCollectionChanged(e);
                }
            }
        }


        private void RaisePreviewRemove(object param)
        {
            if (PreviewRemove != null)
                PreviewRemove(this, (NotifyCollectionChangedEventArgs)param);
        }


        /// <summary>
        /// Calls the base directly. Going through OnCollectionChanged again would repeat the
        /// context check.
        /// </summary>
        private void RaiseCollectionChanged(object param)
        {
            // We are in the creator thread, call the base implementation directly
            base.OnCollectionChanged((NotifyCollectionChangedEventArgs)param);
        }



        /// <summary>
        /// Raises the PropertyChanged event on the creator thread
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Same marshalling as OnCollectionChanged, applied to the Count and Item[]
            // notifications.
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                // Execute the PropertyChanged event on the current thread
                RaisePropertyChanged(e);
            }
            else
            {

                if (_synchronizationContext != null)
                {
                    // Send the PropertyChanged event to the creator thread
                    _synchronizationContext.Send(RaisePropertyChanged, e);
                }
                else
                {
                    RaisePropertyChanged(e);
                }


            }
        }

        private void RaisePropertyChanged(object param)
        {
            // We are in the creator thread, call the base implementation directly
            base.OnPropertyChanged((PropertyChangedEventArgs)param);
        }

        #endregion
    }
}
