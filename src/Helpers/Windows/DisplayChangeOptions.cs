using System;

namespace Helpers.Windows
{
	/// <summary>
	/// Contains settings for the ChangeDisplaySettingsEx API call DisPlay Options parameter.
	/// </summary>
	[Flags]
	public enum DisplayChangeOptions
	{
		/// <summary>
		/// Neutral value.
		/// </summary>
		None = 0x00,
		/// <summary>
		/// Update only the current registry display drives configuration with the new value.  This flag
		/// requires taking effect.  (Do not use with Test and NoReset).
		/// </summary>
		UpdateRegistry = 0x01,
		/// <summary>
		/// Test only, do not apply parameters.
		/// </summary>
		Test = 0x02,
		/// <summary>
		/// Run all device mode and dual view manipulations in full screen mode.
		/// </summary>
		FullScreen = 0x04,
		/// <summary>
		/// Store value in the global registry display driver configuration.
		/// </summary>
		Global = 0x08,
		/// <summary>
		/// If the device being changed is the primary device, update the settings for this device as
		/// well.  The AttachedControl property must be null.  (Do not use with UpdateRegistry,
		/// FullScreen, Global, and/or DualViewAny).
		/// </summary>
		SetPrimary = 0x10,
		/// <summary>
		/// Capture the restorable desktop state.  This restores and reestablishes a display mode on a
		/// device.
		/// </summary>
		NoReset = 0x10000000,
		/// <summary>
		/// Restore the display mode for the device.
		/// </summary>
		Reset = 0x40000000
	}
}
