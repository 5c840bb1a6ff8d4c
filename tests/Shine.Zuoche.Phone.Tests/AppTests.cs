/*
 * Drives the phone App through an Emulator with text commands such as "tap", "type", "back" and
 * "pivot", and checks the screen text that comes back. The constructor gives each test its own
 * storage folder through an environment variable. Tests that search first start the TransitServer
 * once in this process and wait for port 8686. Search types both fields and taps search, and the
 * caller reads the result screen with Next.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using WindowsPhone;
using Xunit;

namespace Shine.Zuoche.Phone.Tests
{
	public class AppTests
	{
		/// <summary>
		/// Static, so it is shared by all tests in the process, and the server thread is started at
		/// most once.
		/// </summary>
		static bool serverStarted;

		public AppTests()
		{
			// xUnit builds a new instance for every test, so each test points PHONE_STORAGE at a
			// fresh temp folder and cannot see settings that another test saved there.
			Environment.SetEnvironmentVariable("PHONE_STORAGE", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
		}

		static Emulator Start()
		{
			var emulator = new Emulator(() => new App());
			// Moves the emulator onto its first screen, so later Do commands act on MainPage.
			emulator.Next();
			return emulator;
		}

		/// <summary>
		/// Starts the transit stand-in server in this process, once, and waits until it listens.
		/// </summary>
		static void StartServer()
		{
			if (!serverStarted)
				new Thread(() => TransitServer.Program.Main(new[] { "--Logging:LogLevel:Default=Warning" })) { IsBackground = true }.Start();
			serverStarted = true;
			// Each call polls again, even after startup, by opening and closing a TCP connection
			// until one succeeds; the test fails if nothing listens within 20 seconds.
			Assert.True(SpinWait.SpinUntil(() =>
			{
				try
				{
					new TcpClient("127.0.0.1", 8686).Dispose();
					return true;
				}
				catch (SocketException)
				{
					return false;
				}
			}, TimeSpan.FromSeconds(20)));
		}

		static Emulator Search(string from, string to)
		{
			StartServer();
			var emulator = Start();
			emulator.Do("type txtStart " + from);
			emulator.Do("type txtEnd " + to);
			emulator.Do("tap 搜索");
			// Returns before the result screen is read; callers take it with Next.
			return emulator;
		}

		[Fact]
		public void Start_ShowsMainPageWithTheDefaultCity()
		{
			// With empty storage the city shown comes from the app's default.
			Assert.Equal("MainPage\n广州\n[切换]\n*换乘  线路\n出发地\ntxtStart: \n目的地\ntxtEnd: \n(搜索)", new Emulator(() => new App()).Next());
		}

		[Fact]
		public void SwitchCity_SetsTheCityAndCancelBringsBackSearch()
		{
			var emulator = Start();

			Assert.EndsWith("[武汉] [香港] [阳江] [云浮] [湛江] [肇庆] [郑州] [中山] [珠海]\n(取消切换)", emulator.Do("tap 切换"));
			var screen = emulator.Do("tap 深圳");
			Assert.StartsWith("MainPage\n深圳\n", screen);
			Assert.EndsWith("txtEnd: \n(搜索)", screen);
			// Application.Current is the App instance the emulator created, so the chosen city is
			// checked in the settings as well as on screen.
			Assert.Equal("深圳", ((App)Application.Current).AppSettings.City);
			emulator.Do("tap 切换");
			Assert.EndsWith("txtEnd: \n(搜索)", emulator.Do("tap 取消切换"));
		}

		[Fact]
		public void BackKey_ClosesTheCityPanelAndSearchStillWorks()
		{
			var emulator = Start();
			emulator.Do("tap 切换");

			Assert.EndsWith("txtEnd: \n(搜索)", emulator.Do("back"));
			Assert.EndsWith("MessageBox: 请输入出发地和目的地", emulator.Do("tap 搜索"));
		}

		[Fact]
		public void City_IsRememberedAcrossSwitchingAwayAndClosing()
		{
			var emulator = Start();
			emulator.Do("tap 切换");
			emulator.Do("tap 深圳");
			emulator.Do("deactivate");
			Assert.StartsWith("MainPage\n深圳\n", emulator.Do("activate"));
			Assert.Equal("深圳", ((App)Application.Current).AppSettings.City);
			Assert.Equal("The app has closed.", emulator.Do("quit"));

			// A new emulator in the same test shares this test's PHONE_STORAGE, so the saved city
			// reappears after quit.
			Assert.StartsWith("MainPage\n深圳\n", new Emulator(() => new App()).Next());
		}

		[Fact]
		public void EmptyFields_ShowTheAppsMessageWithoutARequest()
		{
			var emulator = Start();

			// This test never starts the server, so the message must come from the app's own
			// empty-field check.
			Assert.EndsWith("txtEnd: \n(搜索)\nMessageBox: 请输入出发地和目的地", emulator.Do("tap 搜索"));
			emulator.Do("pivot 1");
			Assert.EndsWith("txtRouteName: \n(搜索)\nMessageBox: 请输入 路线名称", emulator.Do("tap 搜索"));
		}

		[Fact]
		public void AmbiguousPlaces_ArePickedThenThePlansListed()
		{
			var emulator = Search("天河", "广州");

			// Both names match more than one place, so a selection page opens with the first entry
			// of each list marked.
			Assert.Equal("LocationSelection\n出发站\n* 天河客运站\n  天河城\n到达站\n* 广州东站\n  广州火车站\n[确定]", emulator.Next());
			// Index 1 selects the second entry, changing the marked place in each list.
			emulator.Do("select listStartLocations 1");
			emulator.Do("select listEndLocations 1");
			emulator.Do("tap 确定");
			Assert.Equal("BusLines\n  10路: 天河城 → 广州东站, 2站, 在广州东站换乘 27路: 广州东站 → 广州火车站, 2站\n"
				+ "  夜10路: 天河城 → 北京路, 1站, 在北京路换乘 58路: 北京路 → 广州火车站, 2站", emulator.Next());
			// Going back shows the selection page again with the changed choices still marked.
			Assert.Equal("LocationSelection\n出发站\n  天河客运站\n* 天河城\n到达站\n  广州东站\n* 广州火车站\n[确定]", emulator.Do("back"));
		}

		[Fact]
		public void UniquePlaces_GoStraightToThePlans()
		{
			var emulator = Search("中山大学", "越秀");
			Assert.Equal("BusLines\n  58路: 中山大学 → 越秀公园, 2站", emulator.Next());
			emulator.Do("back");
			emulator.Do("type txtStart 体育");
			emulator.Do("type txtEnd 北京路");
			emulator.Do("tap 搜索");

			Assert.Equal("BusLines\n  10路: 体育中心 → 天河城, 1站, 在天河城换乘 夜10路: 天河城 → 北京路, 1站", emulator.Next());
		}

		[Fact]
		public void BackToMainPage_KeepsOneSetOfCityButtons()
		{
			var emulator = Search("中山大学", "越秀");
			emulator.Next();
			emulator.Do("back");

			var screen = emulator.Do("tap 切换");
			// Two parts after the split means the city button appears exactly once, so returning
			// to MainPage did not add the buttons again.
			Assert.Equal(2, screen.Split("[珠海]").Length);
		}

		[Fact]
		public void RouteSearch_ListsEachRoutesDetails()
		{
			StartServer();
			var emulator = Start();
			emulator.Do("pivot 1");
			emulator.Do("type txtRouteName 10");
			emulator.Do("tap 搜索");

			Assert.Equal("BusRoutes\n  RouteName=10路 StartTime=06:00 EndTime=22:30 Company=广州一汽巴士 Cost=2元 Stations=天河客运站-天河城-体育中心-广州东站\n"
				+ "  RouteName=夜10路 StartTime=22:30 EndTime=05:30 Company=广州一汽巴士 Cost=3元 Stations=天河城-北京路", emulator.Next());
		}

		[Fact]
		public void NamesThatMatchNothing_ShowTheServersMessageOnMainPage()
		{
			var emulator = Search("天河", "不存在");
			// An unknown place leaves the user on MainPage, with the server's message in a message
			// box.
			Assert.EndsWith("txtEnd: 不存在\n(搜索)\nMessageBox: 找不到地点: 不存在", emulator.Next());

			emulator.Do("pivot 1");
			emulator.Do("type txtRouteName 99");
			emulator.Do("tap 搜索");
			Assert.EndsWith("txtRouteName: 99\n(搜索)\nMessageBox: 找不到线路: 99", emulator.Next());
		}
	}
}
