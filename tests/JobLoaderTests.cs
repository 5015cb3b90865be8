using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Turbine_Cutter.Tests
{
	public class JobLoaderTests : IClassFixture<ApiServerFixture>
	{
		private readonly JobLoader loader = new JobLoader();

		[Fact]
		public void FetchGangChunkQueuesTheSheetsOfALayoutInOrder()
		{
			var sheets = loader.FetchGangChunk("cut_batches/101/layout", 7).ToArray();

			Assert.Equal(new[] { "sheet_101_1.png", "sheet_101_2.png", "sheet_101_3.png" }, sheets.Select(s => s.filename));
			Assert.Equal(42, sheets[0].job_id);
			Assert.Null(sheets[2].job_id);
			Assert.EndsWith("/files/sheet_101_1.png", sheets[0].url);
		}

		[Fact]
		public void FetchGangChunkGivesNullForALayoutWithoutSheets()
		{
			Assert.Null(loader.FetchGangChunk("cut_jobs/999/layout", 7));
		}

		[Fact]
		public void GetCurrentBatchGivesTheReadyBatchWithoutAnIdAndNullForAnUnknownId()
		{
			var batch = loader.GetCurrentBatch(7);

			Assert.Equal(101, batch.id);
			Assert.Equal("ready", batch.workflow_state);
			Assert.Equal(3, batch.jobs_count);
			Assert.Null(loader.GetCurrentBatch(7, "999"));
		}

		[Fact]
		public async Task GetCurrentBatchGivesNullWhenTheServerAnswersNull()
		{
			// Port 0 lets the operating system pick a free port, which is read back from
			// LocalEndpoint below.
			var server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			var reply = Task.Run(() =>
			{
				using (var client = server.AcceptTcpClient())
				using (var reader = new StreamReader(client.GetStream()))
				using (var writer = new StreamWriter(client.GetStream()))
				{
					// Reads request lines up to the blank line that ends the headers, so the reply
					// goes out only after the whole request head has arrived.
					while (!string.IsNullOrEmpty(reader.ReadLine())) { }
					// Content-Length 4 matches the four bytes of "null", and Connection: close
					// ends the exchange once the socket closes.
					writer.Write("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 4\r\nConnection: close\r\n\r\nnull");
				}
			});
			var settings = ApiServerFixture.WritableAppSettings();
			var endpoint = settings["apiEndpoint"];
			settings["apiEndpoint"] = $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/";
			try
			{
				Assert.Null(loader.GetCurrentBatch(7));
				// Awaiting the server task makes any exception it threw fail the test.
				await reply;
			}
			finally
			{
				settings["apiEndpoint"] = endpoint;
				server.Stop();
			}
		}
	}
}
