/*
 * Plain property bag that pairs a machine's id and name with a status string.
 */
using Newtonsoft.Json;

namespace Models
{
	public class MachineStatus
	{
		public int id { get; set; }
		public string name { get; set; }
		public string status { get; set; }
	}
}
