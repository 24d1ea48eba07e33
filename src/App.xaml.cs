/*
 * Sets up the phone application and shows its root frame. The constructor attaches the
 * unhandled-exception handler, loads the XAML and creates the root frame. With a debugger
 * attached, it also turns on the frame rate counter and turns off user idle detection. The frame
 * becomes the RootVisual only after its first navigation completes, and that one-shot handler then
 * removes itself. Both failure handlers break into an attached debugger and otherwise do nothing.
 */
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace DeviceInfo
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UnhandledException += Application_UnhandledException;

            InitializeComponent();
            InitializePhoneApplication();

            if (Debugger.IsAttached)
            {
				Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Disabling user idle detection stops the screen from locking while a debug
                // session runs.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Handled is never set, so the exception keeps its default outcome when no debugger is
            // attached.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
        /// <summary>
        /// Guards against a second call replacing RootFrame and attaching its handlers twice.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            RootFrame = new PhoneApplicationFrame();
            // Showing the frame waits for the first Navigated event instead of being done here.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Unsubscribing makes this a one-time step, so later navigations leave RootVisual
            // alone.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
