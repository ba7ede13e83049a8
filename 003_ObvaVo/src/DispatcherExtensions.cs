using System;
using System.Windows.Threading;

namespace ObvaVo
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action on the thread of the object, at once when already on it.
        /// </summary>
        public static void Dispatch(this DispatcherObject obj, Action action)
        {
            if (obj.Dispatcher.CheckAccess())
                action();
            else
                obj.Dispatcher.Invoke(action);
        }
    }
}
