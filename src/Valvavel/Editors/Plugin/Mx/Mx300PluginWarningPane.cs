using System.Windows.Forms;

namespace Valvavel.Editors.Plugin.Mx
{
	/// <summary>
	/// Shown in place of the editor while no unit is connected.
	/// </summary>
	public class Mx300PluginWarningPane : UserControl
	{
		public Mx300PluginWarningPane()
		{
			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.Text = "No unit is connected.";
			Controls.Add(label);
		}
	}
}
