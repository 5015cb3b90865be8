/*
 * Loads gang sheet queues and cut batches from the configured API with RestSharp. Each call builds
 * a new client on ConfigurationService.ApiEndpoint, sends the machine token as an Authorization
 * header and employee_id as a parameter, and deserializes the body with Json.NET only when the
 * status is 200. Any other status is logged and returned as null, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using Models;
using RestSharp;

using System.Net;
using Newtonsoft.Json;
using Services;
using log4net;
using System.Reflection;

namespace Turbine_Cutter
{
	class JobLoader
	{
		/// <summary>
		/// One class-wide logger, named after JobLoader through reflection.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public Queue<GangSheet> FetchGangChunk(string url, int employee_id)
		{
			// A null url is treated as empty, so the request targets the base endpoint itself.
			url = url ?? "";
            var client = new RestClient(ConfigurationService.ApiEndpoint);
			var request = new RestRequest(url, Method.GET);
			log.DebugFormat("Making API request for job data: {0}{1}", ConfigurationService.ApiEndpoint, url);
			request.AddHeader("Authorization", String.Format("Token token={0}", ConfigurationService.MachineToken));
			// On a GET this goes into the query string, for example ?employee_id=42.
			request.AddParameter("employee_id", employee_id);
            var response = client.Execute(request);
			// Only exactly 200 counts as success, so other 2xx codes such as 204 also return null.
			if (ReturnNumericStatusCode(response.StatusCode) == 200)
			{
				log.DebugFormat("Received JSON response from API: {0}", response.Content);
				// A body of the JSON literal null deserializes to null, so even a 200 can return
				// null.
				return JsonConvert.DeserializeObject<Queue<GangSheet>>(response.Content);
			}
			else
			{
				log.DebugFormat("Couldn't load design data for this error: {0} {1}", response.Content, response.StatusCode);
				return null;
			}
		}
        /// <summary>
        /// Without a batch_id the server picks the current batch. Any non-200 reply, and a null or empty body, returns null.
        /// </summary>
        public Batch GetCurrentBatch(int employee_id, string batch_id = null)
        {
            var url = "cut_batches";
            if(batch_id != null)
            {
                // For example, batch_id "17" gives cut_batches/17/batch_by_id.
                url = "cut_batches/" + batch_id + "/batch_by_id";
            }
			var client = new RestClient(ConfigurationService.ApiEndpoint);
			var request = new RestRequest(url, Method.GET);
			log.DebugFormat("Making API request for job data: {0}{1}", ConfigurationService.ApiEndpoint, url);
			request.AddHeader("Authorization", String.Format("Token token={0}", ConfigurationService.MachineToken));
			request.AddParameter("employee_id", employee_id);
            var response = client.Execute(request);
			if (ReturnNumericStatusCode(response.StatusCode) == 200)
			{
				log.DebugFormat("Received JSON response from API: {0}", response.Content);
				var batch = JsonConvert.DeserializeObject<Batch>(response.Content);

				// The null-conditional keeps this log line from throwing when the body
				// deserialized to null.
				log.DebugFormat("Batch data response deserialized for batch id: {0}", batch?.id);
				return batch;
			}
			else
			{
				log.DebugFormat("Couldn't load batch data for this error: {0} {1}", response.Content, response.StatusCode);
				return null;
			}
		}
        /// <summary>
        /// Casts the enum to its underlying HTTP code, so HttpStatusCode.OK becomes 200.
        /// </summary>
        private int ReturnNumericStatusCode(HttpStatusCode status_code)
        {
            return (int)status_code;
        }
	}
}
