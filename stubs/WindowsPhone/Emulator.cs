// Stand-in of the phone for running the app on this machine: prints the screen as text and takes typed commands.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
	/// <summary>
	/// Runs an app on its UI thread, whose context it is: each command and posted callback in turn, then the screen.
	/// </summary>
	public class Emulator : SynchronizationContext
	{
		readonly BlockingCollection<Action> actions = new BlockingCollection<Action>();
		readonly BlockingCollection<string> screens = new BlockingCollection<string>();
		bool closed;
		string notice;

		public Emulator(Func<Application> createApp)
		{
			new Thread(() => this.Loop(createApp)) { IsBackground = true }.Start();
		}

		/// <summary>
		/// The app's Main: runs it with the commands read from standard input and prints each screen.
		/// </summary>
		public static void Run(Func<Application> createApp)
		{
			var emulator = new Emulator(createApp);
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					emulator.Send(line);
				emulator.Send("quit");
			}) { IsBackground = true }.Start();
			foreach (var screen in emulator.screens.GetConsumingEnumerable())
				Console.WriteLine("----------\n" + screen);
		}

		public void Send(string command)
		{
			this.actions.Add(() => this.Command(command));
		}

		public string Do(string command)
		{
			this.Send(command);
			return this.Next();
		}

		/// <summary>
		/// Waits for the next screen: the first one, or the one after a request's callback.
		/// </summary>
		public string Next()
		{
			string screen;
			if (!this.screens.TryTake(out screen, TimeSpan.FromSeconds(30)))
				throw new TimeoutException("The app showed no new screen.");
			return screen;
		}

		void Loop(Func<Application> createApp)
		{
			SynchronizationContext.SetSynchronizationContext(this);
			this.Process(() =>
			{
				IsolatedStorageSettings.Load();
				MessageBox.Shown.Clear();
				createApp();
				PhoneApplicationService.Current.Raise(new LaunchingEventArgs());
				var manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
				string page = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
				PhoneApplicationFrame.Instance.Navigate(new Uri("/" + page, UriKind.Relative));
			});
			while (!this.closed)
				this.Process(this.actions.Take());
			this.screens.CompleteAdding();
		}

		/// <summary>
		/// Runs one action and the navigation it asked for; an exception that the app does not handle ends it.
		/// </summary>
		void Process(Action action)
		{
			try
			{
				action();
				PhoneApplicationFrame.Instance.CompleteNavigation();
			}
			catch (Exception e)
			{
				if (!Application.Current.Handle(e.GetBaseException()))
				{
					this.closed = true;
					this.notice = "The app has ended: " + e.GetBaseException().Message;
				}
			}

			this.screens.Add(this.Screen());
		}

		void Command(string line)
		{
			Action act = null;
			try
			{
				act = this.Parse(line.Trim().Split(new[] { ' ' }, 3));
			}
			catch (Exception)
			{
				this.notice = "Nothing to do for: " + line;
			}

			act?.Invoke();
		}

		Action Parse(string[] words)
		{
			var frame = PhoneApplicationFrame.Instance;
			var page = (PhoneApplicationPage)frame.Content;
			var visible = Under(page, true).ToList();
			switch (words[0])
			{
				case "type":
					var box = visible.OfType<TextBox>().First(t => t.Name == words[1]);
					return () => box.Text = words.Length > 2 ? words[2] : string.Empty;
				case "select":
					var list = visible.OfType<ListBox>().First(l => l.Name == words[1]);
					int item = int.Parse(words[2]);
					return () => list.SelectedIndex = item;
				case "pivot":
					var pivot = visible.OfType<Pivot>().First();
					int index = int.Parse(words[1]);
					return () => pivot.SelectedIndex = index;
				case "tap":
					string label = string.Join(" ", words.Skip(1));
					var button = visible.OfType<Button>().FirstOrDefault(b => label == b.Content + string.Empty);
					if (button != null)
						return button.Tap;
					return page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().First(b => page.ApplicationBar.IsVisible && b.IsEnabled && b.Text == label).Tap;
				case "back":
					return () =>
					{
						if (!frame.BackKey())
							this.Close();
					};
				case "deactivate":
					return () => PhoneApplicationService.Current.Raise(new DeactivatedEventArgs());
				case "activate":
					return () => PhoneApplicationService.Current.Raise(new ActivatedEventArgs());
				case "quit":
					return this.Close;
			}

			throw new ArgumentException(words[0]);
		}

		void Close()
		{
			PhoneApplicationService.Current.Raise(new ClosingEventArgs());
			this.closed = true;
			this.notice = "The app has closed.";
		}

		/// <summary>
		/// The element and everything under it, depth first; with visibleOnly, what the screen shows.
		/// </summary>
		internal static IEnumerable<object> Under(object element, bool visibleOnly)
		{
			var uiElement = element as UIElement;
			if (element == null || visibleOnly && uiElement != null && uiElement.Visibility == Visibility.Collapsed)
				yield break;
			yield return element;
			var pivot = element as Pivot;
			IEnumerable children = element is Panel ? ((Panel)element).Children
				: pivot != null ? pivot.Items.Where((item, i) => !visibleOnly || i == pivot.SelectedIndex)
				: element is ContentControl ? new[] { ((ContentControl)element).Content } : new object[0];
			foreach (var child in children)
				foreach (var under in Under(child, visibleOnly))
					yield return under;
		}

		string Screen()
		{
			var lines = new List<string>();
			var page = PhoneApplicationFrame.Instance == null ? null : PhoneApplicationFrame.Instance.Content as PhoneApplicationPage;
			if (!this.closed && page != null)
			{
				lines.Add(page.GetType().Name);
				object previous = null;
				foreach (var element in Under(page.Content, true).OfType<UIElement>())
				{
					switch (element)
					{
						case TextBlock block:
							lines.Add(block.Text);
							break;
						case TextBox box:
							lines.Add(box.Name + ": " + box.Text);
							break;
						case Button button when previous is Button:
							lines[lines.Count - 1] += " [" + button.Content + "]";
							break;
						case Button button:
							lines.Add("[" + button.Content + "]");
							break;
						case ListBox list:
							int i = 0;
							foreach (var item in list.ItemsSource ?? new object[0])
								lines.Add((i++ == list.SelectedIndex ? "* " : "  ") + ItemText(item, list.DisplayMemberPath));
							break;
						case Pivot pivot:
							lines.Add(string.Join("  ", pivot.Items.Cast<PivotItem>().Select((item, index) => (index == pivot.SelectedIndex ? "*" : string.Empty) + item.Header)));
							break;
					}

					previous = element;
				}

				if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
					lines.Add(string.Join(" ", page.ApplicationBar.Buttons.OfType<IApplicationBarIconButton>().Select(b => "(" + b.Text + (b.IsEnabled ? ")" : ", disabled)"))));
			}

			lines.AddRange(MessageBox.Shown.Select(text => "MessageBox: " + text));
			MessageBox.Shown.Clear();
			if (this.notice != null)
				lines.Add(this.notice);
			this.notice = null;
			return string.Join("\n", lines);
		}

		static string ItemText(object item, string displayMemberPath)
		{
			if (displayMemberPath != null)
				return item.GetType().GetProperty(displayMemberPath).GetValue(item) + string.Empty;

			return item as string ?? string.Join(" ", item.GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(item)));
		}

		/// <summary>
		/// Queues the callback on the emulator's action queue, so it runs on the single loop thread
		/// after earlier commands and callbacks, unlike the base SynchronizationContext.Post, which
		/// runs it on a thread-pool thread.
		/// </summary>
		public override void Post(SendOrPostCallback d, object state)
		{
			this.actions.Add(() => d(state));
		}
	}
}
