/*
 * Lists bus routes from a server reply. The page that navigates here hands over the reply's
 * busRoute elements in ContentElement before arrival, and each one becomes a BusRoute in the list.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Xml.Linq;
using Shine.Zuoche.Phone.Entity;

namespace Shine.Zuoche.Phone
{
	public partial class BusRoutes : PhoneApplicationPage
	{
		public XElement ContentElement { get; set; }

		// 构造函数
		public BusRoutes()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A missing child element, such as cost, casts to a null string rather than failing, and
		/// ToArray runs the query once so the list gets a fixed array.
		/// </summary>
		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			// 提取信息
			var items = from item in ContentElement.Elements("busRoute")
						select new BusRoute { RouteName = (string)item.Element("name"),
											  StartTime = (string)item.Element("startTime"),
											  EndTime = (string)item.Element("endTime"),
											  Company = (string)item.Element("company"),
											  Cost = (string)item.Element("cost"),
											  Stations = (string)item.Element("stations")
											};

			// 更新UI界面
			list.ItemsSource = items.ToArray();

			base.OnNavigatedTo(e);
		}
	}
}
