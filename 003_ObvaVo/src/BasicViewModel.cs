using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObvaVo
{
    /// <summary>
    /// Base view model that provides a notify event as well as a method to linke to it
    /// </summary>
    public class BasicViewModel: INotifyPropertyChanged
    {
        #region Membervariables
        /// <summary>
        /// The property changed handler
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedHandler;
        #endregion

        /// <summary>
        /// Implementation of the INotifyProperty Changed Interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free add. Read the current delegate, build a combined one, and publish it only
            // if no other thread has swapped the field in the meantime; otherwise retry with the
            // new value. Delegates are immutable, so the copy that was read never changes
            // underneath.
            add
            {
                PropertyChangedEventHandler handler;
                do
                {
                    handler = PropertyChangedHandler;
                }
                while (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                    ref PropertyChangedHandler,
                    (PropertyChangedEventHandler)Delegate.Combine(handler, value),
                    handler) != handler);
            }
            // Same retry loop for removal; removing a handler that was never added leaves the list
            // as it is.
            remove
            {
                PropertyChangedEventHandler handler;
                do
                {
                    handler = PropertyChangedHandler;
                }
                while (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                    ref PropertyChangedHandler,
                    (PropertyChangedEventHandler)Delegate.Remove(handler, value),
                    handler) != handler);
            }
        }

        #region Methods
        /// <summary>
        /// Notifies the frontend that the property has changed
        /// </summary>
        /// <param name="propertyName">The propery name</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChangedHandler != null)
            {
                PropertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Notifies the frontend that multiple properties have changed
        /// </summary>
        /// <typeparam name="ClassType">The class type where we compare the data</typeparam>
        /// <param name="data">The data</param>
        /// <param name="otherData">The other data</param>
        protected void NotifyPropertiesChanged<ClassType>(ClassType data, ClassType otherData)
        {
            // Iterate across all the properties
            foreach (System.Reflection.PropertyInfo property in typeof(ClassType).GetProperties())
            {
                // And compare the specific values
                Object value1 = property.GetGetMethod().Invoke(data, null);
                Object value2 = property.GetGetMethod().Invoke(otherData, null);
                // Two nulls count as equal and raise nothing. Otherwise value1.Equals decides, so
                // reference types that do not override Equals notify whenever the instances
                // differ, even with the same contents.
                if (value1 == null)
                {
                    // If the first value is null notify if the second value is not null.
                    if (value2 != null)
                    {
                        // If value2 isn't null notify, otherwise don't notify
                        NotifyPropertyChanged(property.Name);
                    }
                }
                else if (!(value1.Equals(value2)))
                {
                    // If we have value1 and value2 compare them.
                    // If they are different notify
                    NotifyPropertyChanged(property.Name);
                } 
            }
        }

        /// <summary>
        /// Notifies the frontend that multiple properties have changed
        /// </summary>
        /// <typeparam name="ClassType">The class type where we compare the data</typeparam>
        /// <param name="data">The data</param>
        protected void NotifyPropertiesChanged<ClassType>(ClassType data)
        {
            // Iterate across all the properties
            foreach (System.Reflection.PropertyInfo property in typeof(ClassType).GetProperties())
            {
                // And notify the frontend that something has changed
                NotifyPropertyChanged(property.Name);
            }
        }
        #endregion

    }
}
