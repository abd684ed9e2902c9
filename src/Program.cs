/*
 * Starts the application with visual styles and runs MainForm.
 */
namespace TorvoZo
{
	using System;
	using System.Windows.Forms;

	internal class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
