using System;
using System.Windows;
using System.ComponentModel;

namespace ObvaVo.Actions
{
    /// <summary>
    /// Play a Sound action
    /// </summary>
    public class ActionPlaySound : ScriptAction
    {
        #region Properties

        /// <summary>
        /// Overriden method
        /// </summary>
        public override string Name
        {
            get { return "Action Play Sound"; }
        }

        /// <summary>
        /// Overriden method
        /// </summary>
        public override string Description
        {
            get { return "Play a Sound"; }
        }

        /// <summary>
        /// Sound frequency
        /// </summary>
        public int Frequency { get; set; }

        /// <summary>
        /// Duration of the sound
        /// </summary>
        public int ToneDuration { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="frequency">Sound frequency in Hz</param>
        /// <param name="duration">Duration of the sound in ms</param>
        /// <param name="worker">Worker used to execute this action</param>
        public ActionPlaySound(int frequency, int duration, BackgroundWorker worker) : base(worker)
        {
            Frequency = frequency;
            ToneDuration = duration;
        }
        #endregion

        #region ScriptAction partial methods implementation

        /// <summary>
        /// Runs on the worker, not on the UI thread.
        /// </summary>
        protected override void DoWork()
        {
            // Console.Beep blocks for ToneDuration ms. It throws ArgumentOutOfRangeException if
            // the frequency is outside 37 to 32767 Hz or the duration is not positive, and Success
            // is then never set.
            Console.Beep(Frequency, ToneDuration);

            Success = true;
        }
        #endregion
    }
}
