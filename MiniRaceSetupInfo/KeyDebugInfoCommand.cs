/*
 * Binds a debug callback to a key with an exact Ctrl, Alt and Shift state, and renders it as text
 * such as Ctrl + F1 - description.
 */
using Microsoft.Xna.Framework.Input;

using Shared.Input;

namespace MiniRaceSetupInfo {
	public delegate void DebugInfoCommandCallback();
	
	public class KeyDebugInfoCommand {
		public Keys Key { get; set; }
		public bool Control { get; set; }
		public bool Alt { get; set; }
		public bool Shift { get; set; }
		public string Description { get; set; }
		public DebugInfoCommandCallback Callback { get; set; }

		public void CheckAndTriggerCommand(KeyEventArgs args) {
			// Modifiers must match exactly, so holding an extra one skips the command.
			if (args.key == Key &&
				args.controlPressed == Control &&
				args.altPressed == Alt &&
				args.shiftPressed == Shift) {
					Callback();
			}
		}

		public string DescriptorString() {
			string descr = "";
			
			if (Control)
				descr += "Ctrl + ";
			if (Alt)
				descr += "Alt + ";
			if (Shift)
				descr += "Shift + ";
			descr += Key.ToString();
			descr += " - ";
			descr += Description;

			return descr;
		}

	}
}
