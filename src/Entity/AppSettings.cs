/*
 * Keeps the chosen city in the phone's isolated storage settings under one key, loaded when the
 * app starts or activates and stored when it deactivates or closes.
 */
using System.IO.IsolatedStorage;

namespace Shine.Zuoche.Phone.Entity
{
	/// <summary>
	/// 程序配置
	/// </summary>
	public class AppSettings
	{
		const string SETTING_KEY = "settings";

		/// <summary>
		/// 获取或设置当前定位城市
		/// </summary>
		public string City { get; set; }

		/// <summary>
		/// 加载程序配置
		/// </summary>
		/// <returns>程序配置</returns>
		public static AppSettings Load()
		{
			AppSettings settings;

			if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue<AppSettings>(SETTING_KEY, out settings))
			{
				settings = new AppSettings { City = "广州" };
			}

			return settings;
		}

		/// <summary>
		/// 保存程序设置
		/// </summary>
		public void Save()
		{
			// This only updates the in-memory dictionary; the data reaches storage when
			// ApplicationSettings.Save runs afterwards, as App does.
			IsolatedStorageSettings.ApplicationSettings[SETTING_KEY] = this;
		}
	}
}
