/*
 * Shows the bus lines from a server reply. The page that navigates here sets ContentElement first,
 * and on arrival the text of each busLine child becomes one list entry.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Xml.Linq;

namespace Shine.Zuoche.Phone
{
	public partial class BusLines : PhoneApplicationPage
	{
		public XElement ContentElement { get; set; }

		// 构造函数
		public BusLines()
		{
			InitializeComponent();
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			// 提取线路
			var lines = from item in ContentElement.Elements("busLine")
						select (string)item;

			// 更新UI界面
			list.ItemsSource = lines;

			base.OnNavigatedTo(e);
		}
	}
}
