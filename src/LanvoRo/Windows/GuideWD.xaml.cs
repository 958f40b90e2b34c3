/*
 * Shows a short guide message in a window on its own STA thread for about two seconds, then stops
 * that thread's dispatcher.
 */
using System.Windows;
using System.Windows.Threading;

namespace LanvoRo.Windows;

public partial class GuideWD
{
    public GuideWD()
    {
        InitializeComponent();
        DataContext = this;
        var width = SystemParameters.PrimaryScreenWidth;
        GuideText.MaxWidth = width;
    }

    private static void ShowSubForm()
    {
        var guideWd = new GuideWD();
        guideWd.GuideText.Text = "PICK A START POINT - Press ESC = (0, 0, 0)";
        guideWd.Show();
        guideWd.Top = 50;
        // Runs the thread's message loop so the window renders, and returns once InvokeShutdown is
        // called.
        Dispatcher.Run();
    }

    public static void RunThread()
    {
        var subThread = new System.Threading.Thread(ShowSubForm);
        subThread.SetApartmentState(System.Threading.ApartmentState.STA);
        subThread.IsBackground = true;
        subThread.Start();
        // Blocks the calling thread for 2000 ms.
        System.Threading.Thread.Sleep(2000);
        // FromThread gives null if the thread has no dispatcher yet, so the call is skipped in
        // that case.
        Dispatcher.FromThread(subThread)?.InvokeShutdown();
    }
}
