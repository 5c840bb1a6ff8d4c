/*
 * Pairs a place's id, which is sent in requests, with its displayed name.
 */
namespace Shine.Zuoche.Phone.Entity
{
	public class Location
	{
		public string Id { get; set; }

		public string Name { get; set; }
	}
}
