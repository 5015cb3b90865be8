using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Services;
using Xunit;

// A JobLoader test points apiEndpoint elsewhere for a moment, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Turbine_Cutter.Tests
{
	/// <summary>
	/// Points ConfigurationManager at the program's own App.config (copied beside the tests), which the
	/// test host does not load by itself, and starts the API stand-in of stubs/ApiServer at its apiEndpoint.
	/// </summary>
	public class ApiServerFixture
	{
		[ModuleInitializer]
		internal static void UseProgramConfig()
		{
			AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", AppContext.BaseDirectory + "Turbine_Cutter.config");
		}

		/// <summary>AppSettings, made writable so that a test can change a setting.</summary>
		internal static NameValueCollection WritableAppSettings()
		{
			var settings = ConfigurationManager.AppSettings;
			typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
			return settings;
		}

		public ApiServerFixture()
		{
			var endpoint = new Uri(ConfigurationService.ApiEndpoint);
			var main = Assembly.Load("ApiServer").EntryPoint;
			Task.Run(() => main.Invoke(null, new object[] { new[] { "--urls", endpoint.GetLeftPart(UriPartial.Authority) } }));
			for (var i = 0; i < 100; i++)
			{
				try
				{
					using (new TcpClient(endpoint.Host, endpoint.Port)) return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new TimeoutException("The API stand-in did not start at " + endpoint);
		}
	}
}
