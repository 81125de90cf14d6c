using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Shared.Utils;
using MiniRaceSetupInfo;

namespace MiniRace
{
	/// <summary>
	/// This code manages the execution of the MiniRace game, including initialising error logging.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// Restart the log about the current execution of the game.
		/// </summary>
		private static void InitLog()
		{
			// Log.txt is reopened on each start, so anything more than this run's log lives only
			// in the crash reports that HandleError writes.
			Log.OpenLogFile(@"C:/Temp/ToyCars/Log.txt");
			Log.WriteLine("Log initialized!");
		}

		/// <summary>
		/// Calls the PC loading dialog, returning whether the game should continue, not.
		/// </summary>
		private static bool RunLoader(ref GraphicsSetUp graphicsConfig, ref string userName, out bool logToFile)
		{
			bool continueWithGame = true;

			PCLoader.LoaderDlg loadingDlg = new PCLoader.LoaderDlg();
			DialogResult result = loadingDlg.ShowDialog();
			if (result == DialogResult.OK)
			{
				graphicsConfig = loadingDlg.GraphicsConfig;
				userName = loadingDlg.UserName;
				logToFile = loadingDlg.LogTTYToFile;

				continueWithGame = true;
			}
			else
			{
				logToFile = false;
				continueWithGame = false;
			}

			return continueWithGame;
		}

		/// <summary>
		/// Watches out for exceptions on Toy Cars, writes them on a log file, and exits the game.
		/// </summary>
		private static void HandleError(Exception e)
		{
			// The log is closed first so the crash report and the message box are handled without
			// the log file still open.
			Log.CloseLogFile();

			// Creates the folder here because the crash path may be reached when InitLog never
			// ran, for example with file logging off.
			if (!Directory.Exists(@"C:/Temp/ToyCars"))
			{
				Directory.CreateDirectory(@"C:/Temp/ToyCars");
			}
			DateTime currentTime = System.DateTime.Now;
			// The name has one-second resolution and no zero padding, so two crashes within the
			// same second write to the same file.
			string file = "Crash_" + currentTime.Year + "_" + currentTime.Month + "_" + currentTime.Day + "_" +
								  currentTime.Hour + "_" + currentTime.Minute + "_" + currentTime.Second + ".txt";
			string fullpath = Path.Combine(@"C:/Temp/ToyCars", file);
			StreamWriter sw = new StreamWriter(fullpath);
			sw.Write(e.Message);
			sw.WriteLine();
			sw.WriteLine(e.ToString());
			sw.Close();
			MessageBox.Show("Error running Toy Cars. A log has been written to " + fullpath +
							".\nPlease report to Marlowe this and any other error logs", "Error Running Toy Cars", MessageBoxButtons.OK,
							MessageBoxIcon.Error);
		}

		/// <summary>
		/// Set up variables based on the arguments the program was run with.
		/// </summary>
		private static void HandleArgs(String[] args, out GraphicsSetUp graphicsConfig, out string userName,
						out bool loopMode, out bool runGame, out bool logToFile)
		{
			graphicsConfig = GraphicsSetUp.XboxQualitySetUp;
			userName = "";
			loopMode = false;
			runGame = true;
			logToFile = false;

			// Only args[0] is checked. Any later arguments are ignored, and an unknown first
			// argument falls through to the setup dialog.
			if (args.Length > 0 && args[0] == "-dev")
			{
				graphicsConfig = GraphicsSetUp.VeryHighQualitySetUp;
				userName = "User";
				return;
			}

			if (args.Length > 0 && args[0] == "-laptop")
			{
				graphicsConfig = GraphicsSetUp.VeryLowQualitySetUp;
				// The screen is 800x600 (4:3), but the back buffer is 400x225 (16:9), so these
				// dimension values don't share one aspect ratio.
				graphicsConfig.screenWidth = 800;
				graphicsConfig.screenHeight = 600;
				graphicsConfig.backBufferWidth = 400;
				graphicsConfig.backBufferHeight = 225;
				userName = "User";
				return;
			}

			if (args.Length > 0 && args[0] == "-loop")
			{
				graphicsConfig = GraphicsSetUp.VeryHighQualitySetUp;
				userName = "Loop";
				loopMode = true;
				return;
			}
			// The dialog runs only when no known switch was given. Cancelling it sets runGame to
			// false, so Main exits without creating the game.
			runGame = RunLoader(ref graphicsConfig, ref userName, out logToFile);
		}

		/// <summary>
		/// This is the method that will Begin the MiniRace game.
		/// </summary>
		static void Main(String[] args)
		{
			try
			{
				GraphicsSetUp graphicsConfig = GraphicsSetUp.XboxQualitySetUp;
				string userName = "";
				bool loopMode = false;
				bool runGame = true;
				bool logToFile = false;

				HandleArgs(args, out graphicsConfig, out userName, out loopMode, out runGame, out logToFile);

				// This is set before InitLog opens the file, so writes made during startup follow
				// the player's choice.
				Log.LogToFile = logToFile;
				if (logToFile)
					InitLog();

				if (runGame)
				{
					// Disposing the game releases its graphics device even when Run throws, before
					// the catch block reports the error.
					using (MiniRaceGame game = new MiniRaceGame(graphicsConfig, userName, loopMode))
					{
						game.Run();
					}
				}
				// This is skipped when an exception is thrown. In that case HandleError closes the
				// log instead.
				Log.CloseLogFile();
			}
			catch (Exception e)
			{
				HandleError(e);
			}
		}
	}
}
