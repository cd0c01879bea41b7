using System.Windows;
using MMInstaller.ViewModels;
using System.ComponentModel;

namespace MMInstaller;

public partial class MainWindow : Window
{
    /// <summary>
    /// Set once closing starts from either path, so a second close request doesn't call Close on a
    /// closing window.
    /// </summary>
    private bool _isClosing = false;

    public MainWindow()
    {
        InitializeComponent();
        var viewModel = new MainViewModel();
        DataContext = viewModel;

        // Subscribe to the CloseWindowRequested event
        viewModel.CloseWindowRequested += ViewModel_CloseWindowRequested;
    }

    private void ViewModel_CloseWindowRequested(object? sender, EventArgs e)
    {
        // Close the window safely only if it hasn't already been closed
        if (!_isClosing)
        {
            _isClosing = true;
            this.Close();
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        // Also marks closing when the user closes the window directly, so a later
        // CloseWindowRequested is ignored.
        _isClosing = true;
    }

}
