/*
 * Builds an HTML system report on a worker thread and streams each progress status into the UI. It
 * then saves and opens the file and shows either the saved path or the error.
 */
using System.Windows;
using System.Windows.Controls;
using PCOptimizer.Services;

namespace PCOptimizer.Views;

public partial class SystemReportView : UserControl
{
    public SystemReportView()
    {
        InitializeComponent();
    }

    private async void GenerateBtn_Click(object sender, RoutedEventArgs e)
    {
        // Disabled while a report is being built so a second generation cannot start alongside it.
        GenerateBtn.IsEnabled = false;
        ProgressPanel.Visibility = Visibility.Visible;
        ResultPanel.Visibility = Visibility.Collapsed;

        var html = await Task.Run(() =>
            SystemReportService.GenerateHtmlReport(status =>
            {
                // Status callbacks arrive on the worker thread, so the text is set through
                // Dispatcher.Invoke.
                Dispatcher.Invoke(() => ProgressDetail.Text = status);
            })
        );

        ProgressDetail.Text = "파일 저장 중...";
        // Saving also runs off the UI thread; result holds the file path on success or the error
        // message on failure.
        var (success, result) = await Task.Run(() => SystemReportService.SaveAndOpen(html));

        ProgressPanel.Visibility = Visibility.Collapsed;
        if (success)
        {
            ResultPanel.Visibility = Visibility.Visible;
            ResultPath.Text = "저장 위치: " + result;
            ResultPath.Foreground = (System.Windows.Media.Brush)FindResource("Success");
        }
        else
        {
            ResultPanel.Visibility = Visibility.Visible;
            ResultPath.Text = "오류: " + result;
            // The error colour replaces the Success brush until a later run saves successfully.
            ResultPath.Foreground = (System.Windows.Media.Brush)FindResource("Danger");
        }
        GenerateBtn.IsEnabled = true;
    }
}
