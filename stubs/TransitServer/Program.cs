// Stand-in of the transit web API that the app calls, for running the app on this machine: it serves
// 127.0.0.1:8686 and computes every answer from transit.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace TransitServer
{
	/// <summary>
	/// Answers each service with a protocol packet, code 404 where nothing is found; an unknown one gets HTTP 400.
	/// </summary>
	public static class Program
	{
		static readonly XElement Data = XElement.Load(Path.Combine(AppContext.BaseDirectory, "transit.xml"));
		static readonly Dictionary<string, string> StopNames = Data.Descendants("stop").ToDictionary(s => (string)s.Attribute("id"), s => (string)s.Attribute("name"));

		public static void Main(string[] args)
		{
			var app = WebApplication.Create(args);
			app.MapGet("/zuoche/", (HttpRequest request) =>
			{
				var query = request.Query;
				string service = query["service"];
				var packet = service == "Locations" ? Locations(query["c"], query["s"], query["d"])
					: service == "BusLines" ? BusLines(query["si"], query["di"])
					: service == "BusRoutes" ? BusRoutes(query["c"], query["k"]) : null;
				return packet == null ? Results.BadRequest() : Results.Text(packet.ToString(), "text/xml", Encoding.UTF8);
			});
			app.Run("http://127.0.0.1:8686");
		}

		static XElement Packet(string name, int code, string message, params object[] content)
		{
			return new XElement("protocol", new XAttribute("version", "1.0"), new XAttribute("name", name),
				new XElement("code", code), new XElement("msg", message), new XElement("content", content));
		}

		static IEnumerable<XElement> City(string name)
		{
			return Data.Elements("city").Where(c => (string)c.Attribute("name") == name);
		}

		/// <summary>
		/// The stops whose names contain the places; the plans straight away where each place is one stop.
		/// </summary>
		static XElement Locations(string city, string from, string to)
		{
			Func<string, List<XElement>> find = place => City(city).Elements("stop").Where(s => ((string)s.Attribute("name")).Contains(place)).ToList();
			var starts = find(from);
			var ends = find(to);
			if (starts.Count == 0 || ends.Count == 0)
				return Packet("locations", 404, "找不到地点: " + (starts.Count == 0 ? from : to));
			if (starts.Count == 1 && ends.Count == 1)
				return BusLines((string)starts[0].Attribute("id"), (string)ends[0].Attribute("id"));
			Func<XElement, XElement> location = s => new XElement("location", new XElement("id", (string)s.Attribute("id")), new XElement("name", (string)s.Attribute("name")));
			return Packet("locations", 200, string.Empty, new XElement("startLocations", starts.Select(location)), new XElement("endLocations", ends.Select(location)));
		}

		/// <summary>
		/// Each route through both stops; else each pair of routes that meet at a stop.
		/// </summary>
		static XElement BusLines(string startId, string endId)
		{
			if (!StopNames.ContainsKey(startId) || !StopNames.ContainsKey(endId))
				return Packet("busLines", 404, "找不到站点");
			var routes = Data.Descendants("route").Select(r => new { Name = (string)r.Attribute("name"), Stops = ((string)r.Attribute("stops")).Split(' ') }).ToList();
			Func<string, string[], string, string, string> ride = (route, stops, from, to) =>
				route + ": " + StopNames[from] + " → " + StopNames[to] + ", " + Math.Abs(Array.IndexOf(stops, to) - Array.IndexOf(stops, from)) + "站";
			var plans = routes.Where(r => r.Stops.Contains(startId) && r.Stops.Contains(endId)).Select(r => ride(r.Name, r.Stops, startId, endId)).ToList();
			if (plans.Count == 0)
				plans = (from first in routes
					 where first.Stops.Contains(startId)
					 from second in routes
					 where second != first && second.Stops.Contains(endId)
					 from transfer in first.Stops.Intersect(second.Stops)
					 select ride(first.Name, first.Stops, startId, transfer) + ", 在" + StopNames[transfer] + "换乘 " + ride(second.Name, second.Stops, transfer, endId)).ToList();
			if (plans.Count == 0)
				return Packet("busLines", 404, "没有找到乘车方案");
			return Packet("busLines", 200, string.Empty, plans.Select(p => new XElement("busLine", p)));
		}

		static XElement BusRoutes(string city, string key)
		{
			var routes = City(city).Elements("route").Where(r => ((string)r.Attribute("name")).Contains(key)).ToList();
			if (routes.Count == 0)
				return Packet("busRoutes", 404, "找不到线路: " + key);
			return Packet("busRoutes", 200, string.Empty, routes.Select(r => new XElement("busRoute",
				new[] { "name", "startTime", "endTime", "company", "cost" }.Select(a => new XElement(a, (string)r.Attribute(a))),
				new XElement("stations", string.Join("-", ((string)r.Attribute("stops")).Split(' ').Select(id => StopNames[id]))))));
		}
	}
}
