// Stand-in for REB, a program of the suite that the launcher starts from REB.dll: its window only.
using System.Windows;
using System.Windows.Controls;

namespace REB
{
    public class MainWindow : Window
    {
        public MainWindow(int userID, string directory)
        {
            Title = "REB";
            Content = new TextBlock { Text = directory };
        }
    }
}
