using System;
using System.IO;
using System.Windows;
using WindowsPhone;
using Xunit;

namespace Shine.Zuoche.Phone.Tests
{
	public class JobTests
	{
		public JobTests()
		{
			Environment.SetEnvironmentVariable("PHONE_STORAGE", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
		}

		static Emulator Start()
		{
			var emulator = new Emulator(() => new App());
			emulator.Next();
			return emulator;
		}

		[Fact]
		public void Start_ShowsMainPageWithTheDefaultCity()
		{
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
			Assert.Equal("深圳", ((App)Application.Current).AppSettings.City);
			emulator.Do("tap 切换");
			Assert.EndsWith("txtEnd: \n(搜索)", emulator.Do("tap 取消切换"));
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

			Assert.StartsWith("MainPage\n深圳\n", new Emulator(() => new App()).Next());
		}

		[Fact]
		public void EmptyFields_ShowTheAppsMessageWithoutARequest()
		{
			var emulator = Start();

			Assert.EndsWith("txtEnd: \n(搜索)\nMessageBox: 请输入出发地和目的地", emulator.Do("tap 搜索"));
			emulator.Do("pivot 1");
			Assert.EndsWith("txtRouteName: \n(搜索)\nMessageBox: 请输入 路线名称", emulator.Do("tap 搜索"));
		}
	}
}
