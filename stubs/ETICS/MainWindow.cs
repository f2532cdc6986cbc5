// Stand-in for ETICS, a program of the suite that the launcher starts from ETICS.dll: its window only.
using System.Windows;
using System.Windows.Controls;

namespace ETICS
{
    public class MainWindow : Window
    {
        public MainWindow(int userID, string directory)
        {
            Title = "ETICS";
            Content = new TextBlock { Text = directory };
        }
    }
}
