/*
 * A component that registers itself in the given container under the name StatusUpdate and holds
 * an optional status bar; Update writes text to that bar and does nothing while no bar is set.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace Lansara.Windows.Forms.ColdStorage
{
	internal class StatusUpdate : Component
	{
		private StatusBar statusBar;

		public StatusUpdate(IContainer container, StatusBar status)
		{
			container.Add(this, "StatusUpdate");
			statusBar = status;
		}

		public StatusUpdate(IContainer container)
		{
			container.Add(this, "StatusUpdate");
			statusBar = null;
		}

		public StatusBar StatusBar
		{
			get 
			{
				return statusBar;
			}
			set
			{
				statusBar = value;
			}
		}

		public void Update(string updateText)
		{
			if (statusBar != null)
				statusBar.Text = updateText;
		}
	}
}
