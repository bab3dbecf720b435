// Stand-in for the product's setup program that the update server offers: it installs nothing
// and only says which version it would install.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace UpdateServer
{
	/// <summary>
	/// The setup program.
	/// </summary>
	static class Setup
	{
		/// <summary>
		/// Shows the version this setup stands for.
		/// </summary>
		[STAThread]
		static void Main()
		{
			string text = "Scan2Docx Setup " + Assembly.GetExecutingAssembly().GetName().Version;
			Console.WriteLine(text);
			MessageBox.Show(text + " (stand-in: nothing is installed).", "Scan2Docx Setup");
		}
	}
}
