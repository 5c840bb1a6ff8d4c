/*
 * Six settable string properties with no checks or logic, so each keeps whatever value is
 * assigned, null included.
 */
namespace Shine.Zuoche.Phone.Entity
{
	/// <summary>
	/// 公交车路线
	/// </summary>
	public class BusRoute
	{
		public string RouteName { get; set; }

		public string StartTime { get; set; }

		public string EndTime { get; set; }

		public string Company { get; set; }

		public string Cost { get; set; }

		public string Stations { get; set; }
	}
}
