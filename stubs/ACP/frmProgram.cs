// Stand-in for ACP, a program of the suite that the launcher starts from ACP.dll: its window only.
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public class frmProgram : Form
    {
        public frmProgram(int userID, string acpDirectory, string sqliteDirectory, bool automaticStart)
        {
            Text = "ACP";
            Controls.Add(new Label { Text = acpDirectory, Dock = DockStyle.Fill });
        }
    }
}
