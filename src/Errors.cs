/*
 * Shows an error message box with an OK button and the error icon, modal to the given owner
 * window.
 */
using System.Windows.Forms;


namespace AspDotNetProjectFtp
{
	public class Errors
	{
		/// <summary>
		/// The private constructor means ShowError can only be called statically.
		/// </summary>
		private Errors()
		{
			
		}

		public static void ShowError(IWin32Window owner, string error, string caption)
		{

			MessageBox.Show( owner, error, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1 );
		}
	}
}
