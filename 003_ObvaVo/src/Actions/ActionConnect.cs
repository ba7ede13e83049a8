using System.ComponentModel;
using ObvaVo.SydaLix.ViewModel;

using System.Windows;


namespace ObvaVo.Actions
{
	/// <summary>
	/// Implementation of the abstract class ScriptAction for connecting to or disconnecting from a Valvalin board.
	/// </summary>
	public class ActionConnect : ScriptAction
	{
		/// <summary>
		/// Gets the view model.
		/// </summary>
		/// <value>The view model.</value>
		public ValvalinViewModel Mvm { get; protected set; }
		/// <summary>
		/// Gets the actor.
		/// </summary>
		/// <value>The actor.</value>
		public Actor Actor { get; protected set; }
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ActionConnect"/> is connecting.
		/// </summary>
		/// <value><c>true</c> if connect; otherwise, <c>false</c>.</value>
		public bool Connect { get; set; }

		/// <summary>
		/// Gets the name of the action.
		/// </summary>
		/// <value>The name of the action.</value>
		public override string Name
		{
			get
			{
				// Text reads "Connecting to" or "Disconnecting from" depending on the Connect
				// flag, followed by the actor's role.
				string s = (Connect ? "Connecting to " : "Disconnecting from ") + Actor.RoleToString();

				string b = "";
				// The board name is appended only while a product is recorded for this actor.
				if (Actor.Product != null)
					b = " (" + Actor.Product.Name + ")";

				return s + b;
			}
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		public override string Description
		{
			get { return "Connect to a Valvalin Board"; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionConnect"/> class.
		/// </summary>
		/// <param name="mvm">The <see cref="ValvalinViewModel"/>.</param>
		/// <param name="actor">The board actor.</param>
		/// <param name="connect">If <c>true</c>, the action will connect to the board, if <c>false</c>, it will disconnect.</param>
		/// <param name="worker">The background worker.</param>
		public ActionConnect(ValvalinViewModel mvm, Actor actor, bool connect, BackgroundWorker worker) : base(worker)
		{
			this.Mvm	= mvm;

			this.Actor	= actor;
			this.Connect = connect;
		}

		/// <summary>
		/// The operation that will be executed by the background worker.
		/// </summary>	
		protected override void DoWork()
		{
			Success = true;

			// Any previously recorded board is removed from the view model and cleared first, so a
			// failed ConnectTo leaves Actor.Product null.
			if(Actor.Product != null)
			{
				Mvm.RemoveProduct(Actor.Product);
				Actor.Product = null;
			}

			if (!Connect)
				return;

			LandeNex product;
			// Passes the current product's UniqueID, or null when the view model has no current
			// product.
			Success = Mvm.ConnectTo(Worker, Actor.Role, Mvm.CurrentProduct != null ? Mvm.CurrentProduct.UniqueID : null, out product);
			if (Success)
			{
				// The board is recorded only on success.
				Actor.Product = product;
			}
		}
	}
}
