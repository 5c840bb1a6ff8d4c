/*
 * Front page with two searches, bus lines from start to end and a route by name, both scoped to
 * the city bound to AppSettings.City. One app bar button serves both searches, and its Click
 * handler is swapped as the pivot changes. While the city picker panel is open, that button is
 * replaced by a cancel button. Each search sends an AsyncWebRequest, posts the reply back to the
 * UI thread, keeps the reply's content element and navigates. OnNavigatedFrom then hands that
 * element to the LocationSelection, BusLines or BusRoutes page being opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Threading;
using System.Xml.Linq;
using Shine.Zuoche.Phone.Net;
using System.Windows.Data;
using System.ComponentModel;

namespace Shine.Zuoche.Phone
{
	public partial class MainPage : PhoneApplicationPage
	{
		/// <summary>
		/// Each inner array is one row of city buttons: OnLoaded puts Cities[i] into grid row i,
		/// column 1, so Cities[2][0] becomes the first button in row 2.
		/// </summary>
		static readonly string[][] Cities = new string[][] { 
			new string[] { "北京", "广州", "上海", "深圳", "香港" }, 
			new string[] { "北京", "长沙", "潮州", "成都", "重庆", "大连", "东莞", "佛山", "广州" }, 
			new string[] { "杭州", "河源", "惠州", "济南", "江门", "揭阳", "茂名", "梅州", "南京" }, 
			new string[] { "青岛", "清远", "汕头", "汕尾", "上海", "韶关", "深圳", "苏州", "天津" }, 
			new string[] { "武汉", "香港", "阳江", "云浮", "湛江", "肇庆", "郑州", "中山", "珠海" } 
		};
		SynchronizationContext syncContext;
		/// <summary>
		/// Holds the content of the latest successful reply; both searches share it, and
		/// OnNavigatedFrom reads it.
		/// </summary>
		XElement contentElement;
		IApplicationBarIconButton appBarCancelBtn;
		IApplicationBarIconButton appBarSearchBtn;

		public MainPage()
		{
			InitializeComponent();

			// 获取当前同步上下文环境
			syncContext = SynchronizationContext.Current;

			Loaded += OnLoaded;

			// 绑定城市
			var cityBinding = new Binding("AppSettings.City") { Source = Application.Current, Mode = BindingMode.TwoWay };
			// With TwoWay mode, text that OnCityChanged writes into tbCity goes back to
			// App.AppSettings.City, which App saves on deactivation and close.
			tbCity.SetBinding(TextBlock.TextProperty, cityBinding);

			appBarCancelBtn = new ApplicationBarIconButton
			{
				IconUri = new Uri("/img/appbar.cancel.rest.png", UriKind.Relative),
				Text = "取消切换"
			};
			appBarCancelBtn.Click += OnAppBarCancelChangeCity;

			// Kept so that the search button can be put back in the first slot after the cancel
			// button has replaced it.
			appBarSearchBtn = (IApplicationBarIconButton)ApplicationBar.Buttons[0];
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded comes again each time the user returns to this page, so the buttons are built
			// on the first Loaded only.
			Loaded -= OnLoaded;
			for (int i = 0; i < Cities.Length; i++)
			{
				var wrap = new WrapPanel();
				wrap.Margin = new Thickness(0, 5, 0, 5);
				wrap.Orientation = Orientation.Horizontal;
				Grid.SetRow(wrap, i);
				Grid.SetColumn(wrap, 1);
				gridCity.Children.Add(wrap);

				for (int j = 0; j < Cities[i].Length; j++)
				{
					var btn = new Button();
					btn.Style = cityStyle;
					btn.Content = Cities[i][j];
					btn.Click += OnCityChanged;
					wrap.Children.Add(btn);
				}
			}
		}

		private void OnCityChanged(object sender, RoutedEventArgs e)
		{
			// Setting the text is the city change itself; the panel then closes and the search
			// button returns to slot 0.
			tbCity.Text = ((Button)sender).Content.ToString();
			cityPanel.Visibility = Visibility.Collapsed;
			ApplicationBar.Buttons[0] = appBarSearchBtn;
		}

		private void OnShowCities(object sender, RoutedEventArgs e)
		{
			cityPanel.Visibility = Visibility.Visible;
			// While the picker is open, slot 0 holds the cancel button instead of the search
			// button.
			ApplicationBar.Buttons[0] = appBarCancelBtn;
		}

		/// <summary>
		/// 公交路线搜索
		/// </summary>
		private void OnBusLineSearch(object sender, EventArgs e)
		{
			string start = txtStart.Text.Trim();
			string end = txtEnd.Text.Trim();

			// Both fields are required; text made only of spaces counts as empty after Trim.
			if ((start == string.Empty) || (end == string.Empty))
			{
				MessageBox.Show("请输入出发地和目的地");
				return;
			}

			// Moves focus off the text boxes, which hides the on-screen keyboard.
			this.Focus();

			// The city and both texts are URL-encoded, so Chinese text and spaces travel as
			// escaped bytes in the query string.
			string uri = string.Format("http://api.transit.example:8686/zuoche/?service={0}&c={1}&s={2}&d={3}", "Locations", HttpUtility.UrlEncode(tbCity.Text), HttpUtility.UrlEncode(start), HttpUtility.UrlEncode(end));
			var webRequest = new AsyncWebRequest(uri, RequestCompleted);
			layer.Visibility = Visibility.Visible;
			// Stays disabled until RequestCompleted re-enables it, so a second search cannot start
			// while one is pending.
			appBarSearchBtn.IsEnabled = false;
			webRequest.Start();
		}

		/// <summary>
		/// 异步请求完成,处理结果
		/// </summary>
		private void RequestCompleted(AsyncRequestEventArgs e)
		{
			// 放到主线程执行
			syncContext.Post
			(
				(state) =>
				{
					// 请求已完成
					Common.WebRequestHelper.InvokeXml(e,
					(result) =>
					{
						// Code comes from the code element of the reply XML, not from the HTTP
						// status; InvokeXml has already required the status to be OK.
						if (result.Code == 200) // 请求成功
						{
							// A reply named locations, in any letter case, opens LocationSelection
							// so the user can choose places; any other successful reply is shown
							// directly as bus lines.
							contentElement = result.ContentElement;

							// 定位信息
							if (string.Compare(result.Name, "locations", StringComparison.OrdinalIgnoreCase) == 0)
							{
								// 显示停车站点选择页面
								NavigationService.Navigate(new Uri("/LocationSelection.xaml", UriKind.Relative));
								return;
							}

							// 跳转到公交路线选择界面
							NavigationService.Navigate(new Uri("/BusLines.xaml", UriKind.Relative));
							return;
						}

						MessageBox.Show(result.Message);
					});

					// The return statements above leave only the inner callback, so these lines
					// run after every outcome, successful or failed.
					layer.Visibility = Visibility.Collapsed;
					appBarSearchBtn.IsEnabled = true;

				}, null);
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			// Each target page gets the same element; which page is opened depends on the reply
			// that triggered the navigation.
			if (e.Content is LocationSelection) // 站点选择界面
			{
				var dest = e.Content as LocationSelection;
				dest.ContentElement = contentElement;
			}
			else if (e.Content is BusLines)
			{
				var dest = e.Content as BusLines;
				dest.ContentElement = contentElement;
			}
			else if (e.Content is BusRoutes)
			{
				var dest = e.Content as BusRoutes;
				dest.ContentElement = contentElement;
			}

			base.OnNavigatedFrom(e);
		}

		protected override void OnBackKeyPress(CancelEventArgs e)
		{
			// 处理选择城市界面点击返回键
			if (cityPanel.Visibility == Visibility.Visible)
			{
				// With the city picker open, Back closes it and restores the search button instead
				// of leaving the page.
				e.Cancel = true;
				cityPanel.Visibility = Visibility.Collapsed;
				ApplicationBar.Buttons[0] = appBarSearchBtn;
			}

			base.OnBackKeyPress(e);
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);
		}

		private void OnAppBarCancelChangeCity(object sender, EventArgs e)
		{
			cityPanel.Visibility = Visibility.Collapsed;
			ApplicationBar.Buttons[0] = appBarSearchBtn;
		}

		/// <summary>
		/// 公交车路线搜索
		/// </summary>
		private void OnRouteSearch(object sender, EventArgs e)
		{
			string name = txtRouteName.Text.Trim();

			if (name == string.Empty)
			{
				MessageBox.Show("请输入 路线名称");
				return;
			}

			this.Focus();

			// Uses the same city scope as the bus line search, with the route name URL-encoded as
			// the k parameter.
			string uri = string.Format("http://api.transit.example:8686/zuoche/?service={0}&c={1}&k={2}", "BusRoutes", HttpUtility.UrlEncode(tbCity.Text), HttpUtility.UrlEncode(name));
			var webRequest = new AsyncWebRequest(uri, BusRouteRequestCompleted);
			layer.Visibility = Visibility.Visible;
			webRequest.Start();
		}

		/// <summary>
		/// 异步请求完成,处理结果
		/// </summary>
		private void BusRouteRequestCompleted(AsyncRequestEventArgs e)
		{
			// 放到主线程执行
			syncContext.Post(
				(state) =>
				{
					layer.Visibility = Visibility.Collapsed;
					appBarSearchBtn.IsEnabled = true;

					// 请求已完成
					Common.WebRequestHelper.InvokeXml(e,
					(result) =>
					{
						// On success the reply content goes to BusRoutes through OnNavigatedFrom;
						// otherwise the server's message is shown.
						if (result.Code == 200) // 请求成功
						{
							contentElement = result.ContentElement;

							// 跳转到公交车路线结果界面
							NavigationService.Navigate(new Uri("/BusRoutes.xaml", UriKind.Relative));
							return;
						}

						MessageBox.Show(result.Message);
					});

				}, null);
		}

		private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index 0 is the bus line search and any other pivot item is the route search;
			// removing a handler that was never added has no effect.
			if (pivot.SelectedIndex == 0)
			{
				// 注销公交车路线搜索事件
				appBarSearchBtn.Click -= OnRouteSearch;
				// 注册公交路线搜索事件
				appBarSearchBtn.Click += OnBusLineSearch;
			}
			else
			{
				// 注册公交车路线搜索事件
				appBarSearchBtn.Click += OnRouteSearch;
				// 注销公交路线搜索事件
				appBarSearchBtn.Click -= OnBusLineSearch;
			}
		}
	}
}
