/*
 * Bindable wrapper around one script action that holds the name, progress, status and notes shown
 * in the UI, with each setter raising its own change notification. The constructor copies the
 * action's description as the name and starts at progress 0, NotStartedYet status and empty notes.
 */
namespace ObvaVo.UI
{
    /// <summary>
    /// This is done to overcome the problem
    ///   of this.DataContext in XAML assuming the
    ///   WindowViewModel for resolving DataBinding.
    /// </summary>
    public class ActionView : BasicViewModel
    {
		private string _Name { get; set; }
		public string Name
		{
			get { return _Name; }
			set
			{
				_Name = value;
				NotifyPropertyChanged("Name");
			}
		}
		private int _Progress { get; set; }
		public int Progress
		{
			get { return _Progress; }
			set
			{
				_Progress = value;
				NotifyPropertyChanged("Progress");
			}
		}
		private ActionStatus _Status { get; set; }
		public ActionStatus Status
		{
			get { return _Status; }
			set
			{
				_Status = value;
				NotifyPropertyChanged("Status");
			}
		}
        private string _Notes { get; set; }
        public string Notes
        {
            get { return _Notes; }
            set
            {
                _Notes = value;
                NotifyPropertyChanged("Notes");
            }
        }
        /// <summary>
        /// Keeps the wrapped action; Name is copied from its description only once, so later
        /// changes to that description are not shown.
        /// </summary>
        public Automatisation.AutomatisationScriptAction Data { get; protected set; }

        public ActionView(Automatisation.AutomatisationScriptAction data)
        {
            this.Data = data;
            // A null data argument throws here, when its Description is read.
            this.Name = data.Description;
            this.Progress = 0;
            this.Status = ActionStatus.NotStartedYet;
            this.Notes = "";
        }
    }
}
