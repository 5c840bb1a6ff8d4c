using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using Shine.Zuoche.Phone.Entity;

namespace Shine.Zuoche.Phone
{
	public partial class App : Application
	{
		/// <summary>
		/// Provides easy access to the root frame of the Phone Application.
		/// </summary>
		/// <returns>The root frame of the Phone Application.</returns>
		public PhoneApplicationFrame RootFrame { get; private set; }
		/// <summary>
		/// MainPage binds its city text two-way to AppSettings.City, so the user's choice is
		/// written back into this object.
		/// </summary>
		public AppSettings AppSettings { get; set; }

		/// <summary>
		/// Initializes the application object.
		/// </summary>
		public App()
		{
			// Global handler for uncaught exceptions. 
			UnhandledException += Application_UnhandledException;

			// Standard Silverlight initialization
			InitializeComponent();

			// Phone-specific initialization
			InitializePhoneApplication();

			// Show graphics profiling information while debugging.
			if (Debugger.IsAttached)
			{
				// Display the current frame rate counters.
				Application.Current.Host.Settings.EnableFrameRateCounter = true;

				// Disable the application idle detection by setting the UserIdleDetectionMode property of the
				// application's PhoneApplicationService object to Disabled.
				// Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
				// and consume battery power when the user is not using the phone.
				PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
			}
		}

		// 代码执行时由Launching事件处理程序调用
		private void Application_Launching(object sender, LaunchingEventArgs e)
		{
			// Loaded again on Activated because the app may have been tombstoned, which loses
			// in-memory state.
			this.AppSettings = AppSettings.Load();
		}

		// 代码执行时由Activated事件处理程序调用
		private void Application_Activated(object sender, ActivatedEventArgs e)
		{
			this.AppSettings = AppSettings.Load();
		}

		// 代码执行时由Deactivated事件处理程序调用
		private void Application_Deactivated(object sender, DeactivatedEventArgs e)
		{
			// Save only puts the object into the settings dictionary; the next line is what writes
			// it to isolated storage.
			this.AppSettings.Save();
			IsolatedStorageSettings.ApplicationSettings.Save();
		}

		// 代码执行时由Closing事件处理程序调用
		private void Application_Closing(object sender, ClosingEventArgs e)
		{
			this.AppSettings.Save();
			IsolatedStorageSettings.ApplicationSettings.Save();
		}

		// 导航到失败时执行的代码
		private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
		{
			if (Debugger.IsAttached)
			{
				// A navigation has failed; break into the debugger
				Debugger.Break();
			}
		}

		// 出现未处理的异常时执行的代码
		private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			if (Debugger.IsAttached)
			{
				// An unhandled exception has occurred; break into the debugger
				Debugger.Break();
			}

			// The exception is not marked handled, so the app still ends after this message.
			MessageBox.Show("抱歉，应用程序遇到未知错误。");
		}

		#region Phone application initialization

		// Avoid double-initialization
		bool phoneApplicationInitialized = false;

		// 不要向此方法中添加任何其他代码
		void InitializePhoneApplication()
		{
			// The guard makes sure the frame is created only once.
			if (phoneApplicationInitialized)
				return;

			// 标准的 Silverlight 初始化
			// Create the frame but don't set it as RootVisual yet; this allows the splash
			// screen to remain active until the application is ready to render.
			RootFrame = new PhoneApplicationFrame();
			// RootVisual is set only after the first navigation completes, so the splash screen
			// stays until a page is ready.
			RootFrame.Navigated += CompleteInitializePhoneApplication;

			// Handle navigation failures
			RootFrame.NavigationFailed += RootFrame_NavigationFailed;

			phoneApplicationInitialized = true;
		}

		// not to add any additional code to this method
		void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
		{
			// 设置root视觉
			if (RootVisual != RootFrame)
				RootVisual = RootFrame;

			// 移除此处理程序，因为只有在整个应用程序初始化后才需要执行一次
			// 此框架才会接收导航
			RootFrame.Navigated -= CompleteInitializePhoneApplication;
		}

		#endregion
	}
}
