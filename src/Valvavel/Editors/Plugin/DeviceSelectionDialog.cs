/*
 * Lists the supplied physical devices and exposes the chosen row through SelectedIndex, with OK
 * enabled only while an item is selected.
 */
using Valvavel.Comm;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valvavel.Editors.Plugin
{
	public class DeviceSelectionDialog : Form
	{
		private Button _okBtn;

		private Button _cancelBtn;

		private ListBox _deviceListBox;

		private Label _promptLabel;

		private Container components;

		/// <summary>
		/// Equals -1 while no row is selected.
		/// </summary>
		public int SelectedIndex => _deviceListBox.SelectedIndex;

		public DeviceSelectionDialog(PhysicalDeviceInfo[] deviceInfos)
		{
			bool constructed = false;
			try
			{
				InitializeComponent();
				_deviceListBox.Items.AddRange(deviceInfos);
				constructed = true;
			}
			finally
			{
				// The flag is still unset only when setup threw, so the partly built form is
				// disposed before the exception propagates.
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		private void DisposeComponents()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		private void InitializeComponent()
		{
			_okBtn = new Button();
			_cancelBtn = new Button();
			_deviceListBox = new ListBox();
			_promptLabel = new Label();
			SuspendLayout();
			_okBtn.Anchor = AnchorStyles.Bottom;
			_okBtn.DialogResult = DialogResult.OK;
			_okBtn.Enabled = false;
			_okBtn.Location = new Point(46, 106);
			_okBtn.Name = "_okBtn";
			_okBtn.Size = new Size(75, 23);
			_okBtn.TabIndex = 0;
			_okBtn.Text = "&OK";
			_okBtn.UseVisualStyleBackColor = true;
			_cancelBtn.Anchor = AnchorStyles.Bottom;
			_cancelBtn.DialogResult = DialogResult.Cancel;
			_cancelBtn.Location = new Point(127, 106);
			_cancelBtn.Name = "_cancelBtn";
			_cancelBtn.Size = new Size(75, 23);
			_cancelBtn.TabIndex = 0;
			_cancelBtn.Text = "&Cancel";
			_cancelBtn.UseVisualStyleBackColor = true;
			_deviceListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_deviceListBox.Location = new Point(12, 40);
			_deviceListBox.Name = "_deviceListBox";
			_deviceListBox.Size = new Size(220, 56);
			_deviceListBox.TabIndex = 3;
			_deviceListBox.SelectedIndexChanged += _deviceListBox_SelectedIndexChanged;
			_promptLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_promptLabel.AutoEllipsis = true;
			_promptLabel.Location = new Point(9, 8);
			_promptLabel.Name = "_promptLabel";
			_promptLabel.Size = new Size(223, 32);
			_promptLabel.TabIndex = 4;
			_promptLabel.Text = "Multiple devices are available.  Please select one to bind to this plugin instance.";
			AcceptButton = _okBtn;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = _cancelBtn;
			ClientSize = new Size(244, 141);
			Controls.Add(_promptLabel);
			Controls.Add(_deviceListBox);
			Controls.Add(_cancelBtn);
			Controls.Add(_okBtn);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DeviceSelectionDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Select a Device";
			ResumeLayout(false);
		}

		private void _deviceListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			_okBtn.Enabled = _deviceListBox.SelectedItem != null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeComponents();
				}
				finally
				{
					// Runs even if disposing the components throws.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
