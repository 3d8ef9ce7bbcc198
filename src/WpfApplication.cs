/*
 * Pumps the current thread's dispatcher in a nested loop.
 */
using System.Windows.Threading;

namespace SelteRex.DesktopClient.WPF
{
    public static class WpfApplication
    {
        /// <summary>
        /// Runs the dispatcher's pending work, rendering included, before returning.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // Background ranks below input and rendering, so the callback ending the frame runs
            // after that work.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
