/*
 * Plain property bag for a login reply, holding its message and the employee's id and name.
 */
using Newtonsoft.Json;

namespace Models
{
	public class EmployeeLogin
	{
		public string message { get; set; }
		public int employee_id { get; set; }
		public string employee_name { get; set; }
	}
}
