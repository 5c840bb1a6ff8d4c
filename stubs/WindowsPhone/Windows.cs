// Stand-in of the Windows Phone 8 (Silverlight) API for running the app on this machine: the members that
// the app and its views use, and a XAML reader. Nothing is drawn or laid out.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows
{
	public class Application
	{
		public Application()
		{
			Current = this;
		}

		public static Application Current { get; private set; }

		public SilverlightHost Host { get; } = new SilverlightHost();

		public IList ApplicationLifetimeObjects { get; } = new List<object>();

		/// <summary>
		/// Only stored; on the phone the assigned element becomes the visible root of the app.
		/// </summary>
		public UIElement RootVisual { get; set; }

		public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

		public static void LoadComponent(object component, Uri resourceLocator)
		{
			XamlLoader.Load(component, resourceLocator);
		}

		internal bool Handle(Exception exception)
		{
			var e = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
			this.UnhandledException?.Invoke(this, e);
			return e.Handled;
		}
	}

	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
		public Exception ExceptionObject { get; set; }

		public bool Handled { get; set; }
	}

	public class SilverlightHost
	{
		public Settings Settings { get; } = new Settings();
	}

	public class Settings
	{
		/// <summary>
		/// Only stored; on the phone, true shows frame rate counters over the app.
		/// </summary>
		public bool EnableFrameRateCounter { get; set; }
	}

	public enum Visibility
	{
		Visible,
		Collapsed
	}

	/// <summary>
	/// Nothing is laid out here, so the margins are not kept.
	/// </summary>
	public struct Thickness
	{
		public Thickness(double left, double top, double right, double bottom)
		{
		}
	}

	public class Style
	{
		public Type TargetType { get; set; }
	}

	public class DataTemplate
	{
	}

	public class RoutedEventArgs : EventArgs
	{
	}

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	public class DependencyProperty
	{
		internal readonly string Name;

		internal DependencyProperty(string name)
		{
			this.Name = name;
		}
	}

	public enum MessageBoxResult
	{
		OK
	}

	public static class MessageBox
	{
		/// <summary>
		/// The texts shown since the emulator last printed the screen.
		/// </summary>
		public static readonly List<string> Shown = new List<string>();

		/// <summary>
		/// Records the text and returns OK at once; on the phone the box is shown and the call
		/// blocks until the user dismisses it.
		/// </summary>
		public static MessageBoxResult Show(string messageBoxText)
		{
			Shown.Add(messageBoxText);
			return MessageBoxResult.OK;
		}
	}

	public class UIElement
	{
		public Visibility Visibility { get; set; }
	}

	public class FrameworkElement : UIElement
	{
		internal readonly Dictionary<string, object> names = new Dictionary<string, object>();
		readonly Dictionary<DependencyProperty, Binding> bindings = new Dictionary<DependencyProperty, Binding>();

		public string Name { get; set; }

		public Thickness Margin { get; set; }

		public Style Style { get; set; }

		public IList Resources { get; } = new List<object>();

		public event RoutedEventHandler Loaded;

		public object FindName(string name)
		{
			object element;
			this.names.TryGetValue(name, out element);
			return element;
		}

		/// <summary>
		/// Reads the bound value into the property now; a TwoWay binding gets the property's later values back.
		/// </summary>
		public void SetBinding(DependencyProperty dp, Binding binding)
		{
			this.bindings[dp] = binding;
			// Read once: no PropertyChanged is followed here, so later source changes never reach
			// the property, unlike Silverlight bindings.
			this.GetType().GetProperty(dp.Name).SetValue(this, binding.Value);
		}

		internal void WriteBack(DependencyProperty dp, object value)
		{
			Binding binding;
			if (this.bindings.TryGetValue(dp, out binding) && binding.Mode == BindingMode.TwoWay)
				binding.Value = value;
		}

		internal void RaiseLoaded()
		{
			this.Loaded?.Invoke(this, new RoutedEventArgs());
		}
	}

	/// <summary>
	/// Builds a view's objects by reflection: attributes set properties, attached values or events wired to the
	/// component's methods; children fill property elements or the content property. A DataTemplate is kept unbuilt.
	/// </summary>
	internal class XamlLoader
	{
		static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
		static readonly string[] ContentProperties = { "Children", "Items", "Buttons", "Content" };
		readonly object component;
		readonly Dictionary<string, object> names;

		XamlLoader(object component)
		{
			this.component = component;
			var element = component as FrameworkElement;
			this.names = element != null ? element.names : new Dictionary<string, object>();
		}

		internal static void Load(object component, Uri resourceLocator)
		{
			using (var stream = component.GetType().Assembly.GetManifestResourceStream(Path.GetFileName(resourceLocator.OriginalString)))
			{
				new XamlLoader(component).Build(XElement.Load(stream), component);
			}
		}

		object Build(XElement xaml, object built)
		{
			built = built ?? Activator.CreateInstance(Resolve(xaml.Name.LocalName));
			if (built is DataTemplate)
				return built;
			// Values in braces, such as bindings and resource references, are skipped, where the
			// phone's XAML parser evaluates them as markup extensions.
			foreach (var attribute in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration && !a.Value.StartsWith("{")))
			{
				string name = attribute.Name.LocalName, value = attribute.Value;
				var e = built.GetType().GetEvent(name);
				if (attribute.Name.Namespace == X)
				{
					if (name == "Name")
					{
						this.names[value] = built;
						var element = built as FrameworkElement;
						if (element != null)
							element.Name = value;
					}
				}
				else if (name.Contains('.'))
				{
					var setter = Resolve(name.Split('.')[0]).GetMethod("Set" + name.Split('.')[1]);
					setter.Invoke(null, new[] { built, Convert(value, setter.GetParameters()[1].ParameterType) });
				}
				else if (e != null)
					e.AddEventHandler(built, Delegate.CreateDelegate(e.EventHandlerType, this.component, value));
				else
				{
					var property = built.GetType().GetProperty(name);
					property.SetValue(built, Convert(value, property.PropertyType));
				}
			}

			foreach (var child in xaml.Elements())
			{
				string name = child.Name.LocalName;
				if (name.Contains('.'))
					this.Fill(built, name.Substring(name.IndexOf('.') + 1), child.Elements());
				else
					this.Fill(built, ContentProperties.First(p => built.GetType().GetProperty(p) != null), new[] { child });
			}

			return built;
		}

		void Fill(object parent, string propertyName, IEnumerable<XElement> children)
		{
			var property = parent.GetType().GetProperty(propertyName);
			foreach (var child in children)
			{
				var value = this.Build(child, null);
				var list = property.GetValue(parent) as IList;
				if (list != null)
					list.Add(value);
				else
					property.SetValue(parent, value);
			}
		}

		static Type Resolve(string name)
		{
			// Matched by simple name in this assembly only, with the XML namespace ignored, unlike
			// XAML, which maps each prefix to a CLR namespace.
			return typeof(XamlLoader).Assembly.GetTypes().First(t => t.IsPublic && t.Name == name);
		}

		static object Convert(string value, Type type)
		{
			if (type == typeof(Type))
				return Resolve(value);
			if (type == typeof(Uri))
				return new Uri(value, UriKind.RelativeOrAbsolute);
			if (type.IsEnum)
				return Enum.Parse(type, value);
			return type == typeof(object) ? value : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}

namespace System.Windows.Data
{
	public enum BindingMode
	{
		OneWay,
		TwoWay
	}

	public class Binding
	{
		readonly string[] path;

		public Binding(string path)
		{
			this.path = path.Split('.');
		}

		public object Source { get; set; }

		public BindingMode Mode { get; set; }

		internal object Value
		{
			get { return this.AtEnd((source, property) => property.GetValue(source)); }
			set { this.AtEnd((source, property) => { property.SetValue(source, value); return value; }); }
		}

		object AtEnd(Func<object, PropertyInfo, object> access)
		{
			// There is no DataContext here, so a null Source throws, where Silverlight would bind
			// to the element's DataContext.
			object source = this.Source;
			for (int i = 0; i < this.path.Length - 1; i++)
				source = source.GetType().GetProperty(this.path[i]).GetValue(source);
			return access(source, source.GetType().GetProperty(this.path[this.path.Length - 1]));
		}
	}
}

namespace System.Windows.Controls
{
	public class Control : FrameworkElement
	{
		/// <summary>
		/// There is no keyboard here, so no focus to move.
		/// </summary>
		public bool Focus()
		{
			return true;
		}
	}

	public class ContentControl : Control
	{
		public object Content { get; set; }
	}

	public class Button : ContentControl
	{
		public event RoutedEventHandler Click;

		internal void Tap()
		{
			this.Click?.Invoke(this, new RoutedEventArgs());
		}
	}

	public class TextBlock : FrameworkElement
	{
		public static readonly DependencyProperty TextProperty = new DependencyProperty("Text");
		string text = string.Empty;

		public string Text
		{
			get { return this.text; }
			set
			{
				this.text = value;
				this.WriteBack(TextProperty, value);
			}
		}
	}

	public class TextBox : Control
	{
		public string Text { get; set; } = string.Empty;
	}

	public class Panel : FrameworkElement
	{
		public List<UIElement> Children { get; } = new List<UIElement>();
	}

	public class Grid : Panel
	{
		public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();

		public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

		/// <summary>
		/// Nothing is laid out here, so a child's cell is not kept.
		/// </summary>
		public static void SetRow(UIElement element, int value)
		{
		}

		public static void SetColumn(UIElement element, int value)
		{
		}
	}

	public class RowDefinition
	{
	}

	public class ColumnDefinition
	{
	}

	public enum Orientation
	{
		Vertical,
		Horizontal
	}

	public class SelectionChangedEventArgs : RoutedEventArgs
	{
	}

	public class ListBox : Control
	{
		IEnumerable itemsSource;

		public IEnumerable ItemsSource
		{
			get { return this.itemsSource; }
			set
			{
				this.itemsSource = value;
				this.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// Only stored: this ListBox has no SelectionChanged event, unlike Silverlight's, which
		/// raises it on each change.
		/// </summary>
		public int SelectedIndex { get; set; } = -1;

		public object SelectedItem
		{
			get { return this.SelectedIndex < 0 ? null : this.itemsSource.Cast<object>().ElementAtOrDefault(this.SelectedIndex); }
		}

		public string DisplayMemberPath { get; set; }

		/// <summary>
		/// Kept but never applied; on the phone it builds each item's visuals.
		/// </summary>
		public DataTemplate ItemTemplate { get; set; }
	}
}

namespace System.Windows.Navigation
{
	public enum NavigationMode
	{
		New,
		Back
	}

	public class NavigationEventArgs : EventArgs
	{
		internal NavigationEventArgs(object content, NavigationMode mode)
		{
			this.Content = content;
			this.NavigationMode = mode;
		}

		public object Content { get; private set; }

		public NavigationMode NavigationMode { get; private set; }
	}

	/// <summary>
	/// Carries nothing, unlike Silverlight's, which gives the Exception, the Uri and a Handled
	/// flag.
	/// </summary>
	public class NavigationFailedEventArgs : EventArgs
	{
	}

	public class NavigationService
	{
		readonly PhoneApplicationFrame frame;

		internal NavigationService(PhoneApplicationFrame frame)
		{
			this.frame = frame;
		}

		public bool Navigate(Uri source)
		{
			return this.frame.Navigate(source);
		}
	}
}
