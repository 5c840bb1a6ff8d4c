// Stand-in of the Windows Phone 8 API for running the app on this machine: the members that the app uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace Microsoft.Phone.Controls
{
	public class WrapPanel : Panel
	{
		public Orientation Orientation { get; set; }
	}

	public class PivotItem : ContentControl
	{
		public object Header { get; set; }
	}

	/// <summary>
	/// Selects its first item on its first Loaded; each change of SelectedIndex raises SelectionChanged.
	/// </summary>
	public class Pivot : Control
	{
		int selectedIndex = -1;

		public Pivot()
		{
			this.Loaded += (sender, e) =>
			{
				if (this.selectedIndex < 0)
					this.SelectedIndex = 0;
			};
		}

		public List<object> Items { get; } = new List<object>();

		public int SelectedIndex
		{
			get { return this.selectedIndex; }
			set
			{
				if (value != this.selectedIndex)
				{
					this.selectedIndex = value;
					this.SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
				}
			}
		}

		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
	}

	public class PhoneApplicationPage : ContentControl
	{
		public IApplicationBar ApplicationBar { get; set; }

		public NavigationService NavigationService { get; internal set; }

		protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
		{
		}

		protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
		{
		}

		protected internal virtual void OnBackKeyPress(CancelEventArgs e)
		{
		}
	}

	/// <summary>
	/// Shows one page at a time; a navigation is carried out after the handler that asked for it returns.
	/// </summary>
	public class PhoneApplicationFrame : ContentControl
	{
		internal static PhoneApplicationFrame Instance;
		readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
		Uri pending;

		public PhoneApplicationFrame()
		{
			Instance = this;
		}

		public event EventHandler<NavigationEventArgs> Navigated;

		public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

		public bool Navigate(Uri source)
		{
			this.pending = source;
			return true;
		}

		internal void CompleteNavigation()
		{
			while (this.pending != null)
			{
				string name = Path.GetFileNameWithoutExtension(this.pending.OriginalString);
				this.pending = null;
				// The page is the class in the app's assembly whose name equals the URI's file
				// name, with folders ignored; on the phone the URI names the XAML file whose page
				// is created.
				var type = Application.Current.GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == name && t.IsSubclassOf(typeof(PhoneApplicationPage)));
				if (type == null)
				{
					this.NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
					return;
				}

				if (this.Content != null)
					this.backStack.Push((PhoneApplicationPage)this.Content);
				this.Show((PhoneApplicationPage)Activator.CreateInstance(type), NavigationMode.New);
			}
		}

		/// <summary>
		/// The hardware back key. False when there is no page behind, and so the app closes.
		/// </summary>
		internal bool BackKey()
		{
			var e = new CancelEventArgs();
			((PhoneApplicationPage)this.Content).OnBackKeyPress(e);
			if (e.Cancel)
				return true;
			if (this.backStack.Count == 0)
				return false;
			this.Show(this.backStack.Pop(), NavigationMode.Back);
			return true;
		}

		void Show(PhoneApplicationPage page, NavigationMode mode)
		{
			var e = new NavigationEventArgs(page, mode);
			var current = this.Content as PhoneApplicationPage;
			if (current != null)
				current.OnNavigatedFrom(e);
			this.Content = page;
			page.NavigationService = new NavigationService(this);
			page.OnNavigatedTo(e);
			foreach (var element in Emulator.Under(page, false).OfType<FrameworkElement>().ToList())
				element.RaiseLoaded();
			this.Navigated?.Invoke(this, e);
		}
	}
}

namespace Microsoft.Phone.Shell
{
	public enum IdleDetectionMode
	{
		Enabled,
		Disabled
	}

	public class LaunchingEventArgs : EventArgs
	{
	}

	public class ActivatedEventArgs : EventArgs
	{
	}

	public class DeactivatedEventArgs : EventArgs
	{
	}

	public class ClosingEventArgs : EventArgs
	{
	}

	public class PhoneApplicationService
	{
		public PhoneApplicationService()
		{
			Current = this;
		}

		public static PhoneApplicationService Current { get; private set; }

		/// <summary>
		/// Only stored here; on the phone, Disabled keeps the screen from locking while the user is
		/// idle.
		/// </summary>
		public IdleDetectionMode UserIdleDetectionMode { get; set; }

		public event EventHandler<LaunchingEventArgs> Launching;

		public event EventHandler<ActivatedEventArgs> Activated;

		public event EventHandler<DeactivatedEventArgs> Deactivated;

		public event EventHandler<ClosingEventArgs> Closing;

		internal void Raise(EventArgs e)
		{
			if (e is LaunchingEventArgs launching)
				this.Launching?.Invoke(this, launching);
			else if (e is ActivatedEventArgs activated)
				this.Activated?.Invoke(this, activated);
			else if (e is DeactivatedEventArgs deactivated)
				this.Deactivated?.Invoke(this, deactivated);
			else if (e is ClosingEventArgs closing)
				this.Closing?.Invoke(this, closing);
		}
	}

	public interface IApplicationBar
	{
		IList Buttons { get; }

		bool IsVisible { get; set; }
	}

	public class ApplicationBar : IApplicationBar
	{
		public IList Buttons { get; } = new List<object>();

		public bool IsVisible { get; set; } = true;
	}

	public interface IApplicationBarIconButton
	{
		Uri IconUri { get; set; }

		string Text { get; set; }

		bool IsEnabled { get; set; }

		event EventHandler Click;
	}

	public class ApplicationBarIconButton : IApplicationBarIconButton
	{
		public Uri IconUri { get; set; }

		public string Text { get; set; }

		public bool IsEnabled { get; set; } = true;

		public event EventHandler Click;

		internal void Tap()
		{
			this.Click?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace System.IO.IsolatedStorage
{
	/// <summary>
	/// Saved with DataContractSerializer to settings.xml in $PHONE_STORAGE, else IsolatedStore beside the app.
	/// </summary>
	public sealed class IsolatedStorageSettings : Dictionary<string, object>
	{
		/// <summary>
		/// Null until the emulator calls Load, unlike the phone, where ApplicationSettings can be
		/// read at any time.
		/// </summary>
		public static IsolatedStorageSettings ApplicationSettings { get; private set; }

		static string FilePath
		{
			get { return Path.Combine(Environment.GetEnvironmentVariable("PHONE_STORAGE") ?? Path.Combine(AppContext.BaseDirectory, "IsolatedStore"), "settings.xml"); }
		}

		public bool TryGetValue<T>(string key, out T value)
		{
			object stored;
			bool found = base.TryGetValue(key, out stored) && stored is T;
			value = found ? (T)stored : default(T);
			return found;
		}

		public void Save()
		{
			var settings = new XElement("settings");
			foreach (var pair in this)
			{
				var value = new XDocument();
				using (var writer = value.CreateWriter())
				{
					new DataContractSerializer(pair.Value.GetType()).WriteObject(writer, pair.Value);
				}

				settings.Add(new XElement("setting", new XAttribute("key", pair.Key), new XAttribute("type", pair.Value.GetType().AssemblyQualifiedName), value.Root));
			}

			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			settings.Save(FilePath);
		}

		internal static void Load()
		{
			ApplicationSettings = new IsolatedStorageSettings();
			if (!File.Exists(FilePath))
				return;

			foreach (var setting in XElement.Load(FilePath).Elements())
			{
				using (var reader = setting.Elements().First().CreateReader())
				{
					ApplicationSettings[(string)setting.Attribute("key")] = new DataContractSerializer(Type.GetType((string)setting.Attribute("type"))).ReadObject(reader);
				}
			}
		}
	}
}
