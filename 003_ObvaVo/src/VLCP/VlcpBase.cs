/*
 * Gives derived classes the view model and Vlcp object they were built with, plus one static
 * AutoResetEvent, created signaled, that all derived classes share.
 */
using ObvaVo.SydaLix.ViewModel;
using System.Threading;

namespace ObvaVo.VLCP
{
    public abstract class VlcpBase
    {
        public ValvalinViewModel Mvm { get; private set; }
        public Vlcp Vlcp { get; protected set; }

        public VlcpBase(ValvalinViewModel mvm, Vlcp vlcp)
        {
            Mvm = mvm;
            Vlcp = vlcp;
        }

        protected static AutoResetEvent VlcpPermission = new AutoResetEvent(true);
    }
}
