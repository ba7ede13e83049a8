/*
 * Holds one UcCommand and a retry count for an action bound to the Uc destination through
 * ActionCommand's single-destination constructor.
 */
using System.ComponentModel;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Actions
{
    public class ActionUsbSendUcCommand : ActionCommand
    {
        #region Property
        private UcCommand UcCommand { get; set; }
        /// <summary>
        /// Starts at 1 and is overwritten by the constructor's retry argument.
        /// </summary>
        private int Retry = 1;
        #endregion

        #region Methods
        public ActionUsbSendUcCommand(Actor actor, UcCommand ucCmd, bool checkAck, int retry, BackgroundWorker worker) : base(actor, EDestination.Uc, worker)
        {
            Actor = actor;
            UcCommand = ucCmd;
            Retry = retry; 
            Worker = worker;
        }

        public override string Description { get { return "Send Uc command"; } }
        public override string Name { get { return "ActionSendUcCommand"; } }
        protected override void DoWork()
        {

        }
        #endregion
    }
}
