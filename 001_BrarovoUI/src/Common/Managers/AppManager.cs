using System;
using System.Windows.Forms;

namespace Brarovo.UI.Common.Managers
{
    /// <summary>
    /// Application-wide actions of the Windows Forms client.
    /// </summary>
    public sealed class AppManager
    {
        public static readonly AppManager Instance = new AppManager();

        private AppManager()
        {
        }

        /// <summary>
        /// Shows the warning, runs the action and restarts the application with its command line.
        /// With askConfirmation the warning also offers Cancel, which leaves everything as it is.
        /// </summary>
        public void Restart(string warning, Action beforeRestart, bool askConfirmation)
        {
            var buttons = askConfirmation ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
            if (MessageBox.Show(warning, Application.ProductName, buttons, MessageBoxIcon.Warning) != DialogResult.OK)
            {
                return;
            }

            beforeRestart();
            Application.Restart();
        }
    }
}
