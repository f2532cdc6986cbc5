/*
 * WPF splash window that shows the given image bytes only when they are non-empty.
 */
using System.Windows;

namespace Launcher
{
    public partial class Splash : Window
    {
        public Splash(byte[] image)
        {
            InitializeComponent();
            if (image != null && image.Length > 0) imgSplash.Source = Helper.Helper.byteToBitmapImage(image);
        }
    }
}
