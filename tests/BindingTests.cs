/*
 * xUnit tests of how an effect binds a unit. The first three build a PluginHost from "Name=GUID"
 * entries, the form HardwareUnit reads from PROGRAM_UNITS, send opcode 19, and check deviceState
 * and the bound unit's GUID. They expect state 5 while no unit is bound. The last test drives
 * DeviceSelectionDialog directly.
 */
using System;
using System.Windows.Forms;
using Valvavel.Comm;
using Valvavel.Editors.Plugin;
using Xunit;

public unsafe class BindingTests
{
	private const string First = "Stage=11111111-2222-3333-4444-555555555555";

	private const string Second = "Studio=66666666-7777-3333-4444-555555555555";

	private static readonly Guid SecondGuid = new Guid("66666666-7777-3333-4444-555555555555");

	private static Guid BoundGuid(PluginHost host)
	{
		// Throws NullReferenceException while no unit is bound, since the handle's Target is then
		// null.
		PluginEditorModel model = (PluginEditorModel)System.Runtime.InteropServices.GCHandle.FromIntPtr(host.Base->editorModel).Target;
		// The ParentDevice of the model's device is the unit, so this is the unit's GUID.
		return model.VirtualDevice.ParentDevice.Info.Guid;
	}

	[Fact]
	public void BindsTheUnitWhoseGuidWasRestored()
	{
		using (PluginHost host = new PluginHost(First, Second))
		{
			for (int i = 0; i < 4; i++)
			{
				// Restores the GUID before the first idle, so binding picks the second unit
				// although two are attached.
				host.SetParameter(i, PluginHost.GuidParameter(SecondGuid, i));
			}
			host.Dispatch(19);
			Assert.NotEqual(5, host.Base->deviceState);
			Assert.Equal(SecondGuid, BoundGuid(host));
			Assert.Equal(PluginHost.GuidParameter(SecondGuid, 3), host.GetParameter(3));
		}
	}

	[Fact]
	public void BindsTheOnlyUnitOnceOneIsAttached()
	{
		using (PluginHost host = new PluginHost())
		{
			host.Dispatch(19);
			Assert.Equal(5, host.Base->deviceState);
			// HardwareUnit reads the variable anew on each lookup, so the next idle finds this
			// unit.
			Environment.SetEnvironmentVariable(HardwareUnit.UnitsSetting, Second);
			host.Dispatch(19);
			Assert.NotEqual(5, host.Base->deviceState);
			Assert.Equal(SecondGuid, BoundGuid(host));
		}
	}

	[Fact]
	public void AsksWhichUnitWhenSeveralAreAttached()
	{
		using (PluginHost host = new PluginHost(First, Second))
		{
			// Cancel with no selection leaves the effect unbound.
			Answer("_cancelBtn", -1, () => host.Dispatch(19));
			Assert.Equal(5, host.Base->deviceState);
			Answer("_okBtn", 1, () => host.Dispatch(19));
			Assert.Equal(SecondGuid, BoundGuid(host));
		}
	}

	[Fact]
	public void DialogListsUnitsAndEnablesOkOnSelection()
	{
		PhysicalDeviceInfo[] units = { new PhysicalDeviceInfo("Stage", Guid.NewGuid()), new PhysicalDeviceInfo("Studio", Guid.NewGuid()) };
		using (DeviceSelectionDialog dialog = new DeviceSelectionDialog(units))
		{
			ListBox list = (ListBox)dialog.Controls["_deviceListBox"];
			Button ok = (Button)dialog.Controls["_okBtn"];
			Assert.Equal("Studio", list.GetItemText(list.Items[1]));
			Assert.False(ok.Enabled);
			Assert.Equal(-1, dialog.SelectedIndex);
			list.SelectedIndex = 1;
			Assert.True(ok.Enabled);
			Assert.Equal(1, dialog.SelectedIndex);
		}
	}

	/// <summary>
	/// Runs action, which shows the selection dialog, and answers it as a person would: selects
	/// the unit at index (none when -1) and clicks the named button.
	/// </summary>
	private static void Answer(string button, int index, Action action)
	{
		// A WinForms timer ticks on the UI thread, so it runs while the dialog's modal loop pumps
		// messages inside action.
		using (Timer timer = new Timer())
		{
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is DeviceSelectionDialog)
					{
						// Stopped first so the dialog is answered only once.
						timer.Stop();
						((ListBox)form.Controls["_deviceListBox"]).SelectedIndex = index;
						((Button)form.Controls[button]).PerformClick();
						return;
					}
				}
			};
			timer.Start();
			action();
		}
	}
}
