/*
 * Holds one batch's fields as plain properties whose snake_case names match the JSON keys read by
 * JobLoader.GetCurrentBatch.
 */
using Newtonsoft.Json;

namespace Models
{
	public class Batch
	{
		public int id { get; set; }
		public string workflow_state { get; set; }
		public string batch_type { get; set; }
		public string print_type { get; set; }
		public bool print_by_order { get; set; }
		public string decoration_type { get; set; }
		public int jobs_count { get; set; }
	}
}
