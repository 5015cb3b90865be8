/*
 * Holds one gang sheet entry, and JobLoader.FetchGangChunk turns a JSON array of these into a
 * queue.
 */
using Newtonsoft.Json;

namespace Models
{
	public class GangSheet
	{
		public int order_id { get; set; }
		public int item_id { get; set; }
		/// <summary>
		/// Nullable, so a null or absent job id stays null instead of becoming zero.
		/// </summary>
		public int? job_id { get; set; }
		public int account_id { get; set; }
		public string purchase_order { get; set; }
		public int quantity { get; set; }
		public string filename { get; set; }
		public string url { get; set; }
		public string decoration_type { get; set; }
		public string print_type { get; set; }
	}
}
