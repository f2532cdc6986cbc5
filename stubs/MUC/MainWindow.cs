// Stand-in for MUC, a program of the suite that the launcher starts from MUC.dll: its window only.
using System.Windows;
using System.Windows.Controls;

namespace MUC
{
    public class MainWindow : Window
    {
        public MainWindow(int userID, string directory)
        {
            Title = "MUC";
            Content = new TextBlock { Text = directory };
        }
    }
}
