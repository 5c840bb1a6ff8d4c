/*
 * Lets the user pick exact start and end places, then asks the server for bus lines between their
 * ids. The place lists come from ContentElement, which the navigating page sets. The reply is
 * kept, and handed to the BusLines page as this page is left.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Xml.Linq;
using System.Threading;
using Shine.Zuoche.Phone.Entity;
using Shine.Zuoche.Phone.Net;

namespace Shine.Zuoche.Phone
{
	public partial class LocationSelection : PhoneApplicationPage
	{
		public XElement ContentElement { get; set; }
		/// <summary>
		/// Captured in the constructor on the UI thread, so RequestCompleted, which AsyncWebRequest
		/// calls from its response callback, can post UI work back to that thread.
		/// </summary>
		SynchronizationContext syncContext;
		XElement busLinesContentElement;

		public LocationSelection()
		{
			InitializeComponent();
			// 获取当前同步上下文环境
			syncContext = SynchronizationContext.Current;
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			// The lists are filled only on a new navigation, so coming back from BusLines keeps
			// the user's choices.
			if (e.NavigationMode == NavigationMode.New)
			{
				listStartLocations.ItemsSource = GetLocations("startLocations");
				listEndLocations.ItemsSource = GetLocations("endLocations");

				listStartLocations.SelectedIndex = 0;
				listEndLocations.SelectedIndex = 0;
			}

			base.OnNavigatedTo(e);
		}

		private Location[] GetLocations(string name)
		{
			// ContentElement must hold the named child with location elements in it; a location
			// without id or name gets a null field.
			return (from location in ContentElement.Element(name).Elements("location")
					select new Location { Id = (string)location.Element("id"), Name = (string)location.Element("name") })
					.ToArray();
		}

		private void OnOK(object sender, RoutedEventArgs e)
		{
			layer.Visibility = Visibility.Visible;
			string startLocationId = ((Location)listStartLocations.SelectedItem).Id;
			string endLocationId = ((Location)listEndLocations.SelectedItem).Id;

			// 请求站点换乘信息
			string uri = string.Format("http://api.transit.example:8686/zuoche/?service={0}&si={1}&di={2}", "BusLines", startLocationId, endLocationId);
			var webRequest = new AsyncWebRequest(uri, RequestCompleted);
			webRequest.Start();
		}

		/// <summary>
		/// 异步请求完成,处理结果
		/// </summary>
		private void RequestCompleted(AsyncRequestEventArgs e)
		{
			// 放到主线程执行
			syncContext.Post(
				(state) =>
				{
					layer.Visibility = Visibility.Collapsed;

					// 请求已完成
					Common.WebRequestHelper.InvokeXml(e,
					(result) =>
					{
						if (result.Code == 200) // 请求成功
						{
							// Stored before navigating, because OnNavigatedFrom runs during the
							// navigation and copies it into the BusLines page.
							busLinesContentElement = result.ContentElement;

							// 跳转到公交路线选择界面
							NavigationService.Navigate(new Uri("/BusLines.xaml", UriKind.Relative));
							return;
						}

						MessageBox.Show(result.Message);
					});

				}, null);
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			var dest = e.Content as BusLines;
			if (dest != null)
			{
				dest.ContentElement = busLinesContentElement;
			}

			base.OnNavigatedFrom(e);
		}
	}
}
