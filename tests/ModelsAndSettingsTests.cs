/*
 * Tests how Job derives job_name from a file name, and how ConfigurationService reads the
 * program's App.config, which ApiServerFixture's module initializer points ConfigurationManager
 * at.
 */
using Models;
using Services;
using Xunit;

namespace Turbine_Cutter.Tests
{
	public class ModelsAndSettingsTests
	{
		private static Job JobFor(string file_name) => new Job("1", file_name, "black", "", "", false, false, false, "1", "0", "0");

		[Fact]
		public void JobNameDropsTheExtensionUnderscoresSpacesAndKeepsSixtyCharacters()
		{
			Assert.Equal("Big_Logo_Front", JobFor("Big Logo Front.png").job_name);
			// 61 letters plus ".png" lose the extension, leaving 61 characters, which are then cut
			// to 60.
			Assert.Equal(new string('a', 60), JobFor(new string('a', 61) + ".png").job_name);
		}

		[Fact]
		public void ConfigurationServiceReadsTheProgramsAppConfig()
		{
			Assert.Equal("http://127.0.0.1:5080/", ConfigurationService.ApiEndpoint);
			Assert.Equal("60000", ConfigurationService.JobTimeInterval);
			Assert.False(ConfigurationService.BatchMode);
			Assert.Equal("", ConfigurationService.RipServerUri);
		}

		[Fact]
		public void ConfigurationServiceFlagsAreTrueForTrueInAnyCase()
		{
			var settings = ApiServerFixture.WritableAppSettings();
			// Upper-case "TRUE" shows that the comparison ignores case.
			settings["devMode"] = "TRUE";

			Assert.True(ConfigurationService.DevMode);
		}
	}
}
