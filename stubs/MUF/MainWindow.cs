// Stand-in for MUF, a program of the suite that the launcher starts from MUF.dll: its window only.
using System.Windows;
using System.Windows.Controls;

namespace MUF
{
    public class MainWindow : Window
    {
        public MainWindow(int userID, string directory)
        {
            Title = "MUF";
            Content = new TextBlock { Text = directory };
        }
    }
}
