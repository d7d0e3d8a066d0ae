/*
 * Shows a splash overlay with an icon from IconHelper.CreateAppIcon(64) and a status line that
 * SetStatus replaces.
 */
using System.Windows.Controls;
using PCOptimizer.Helpers;

namespace PCOptimizer.Views
{
    public partial class SplashOverlay : UserControl
    {
        public SplashOverlay()
        {
            InitializeComponent();
            SplashIcon.Source = IconHelper.CreateAppIcon(64);
        }

        public void SetStatus(string text) => LoadingText.Text = text;
    }
}
