/*
 * Checks the first launch of a harness and then a second Start on the same database. The first
 * launch sets the database path and platform, flags the app as updated, counts one launch, and can
 * resolve every typed service registered in the container. The second Start clears the updated
 * flag and counts two launches.
 */
using System.IO;
using System.Linq;
using Autofac;
using Autofac.Core;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.DBManager;
using Xunit;

namespace HearingRemote.Tests
{
    public class StartTests
    {
        [Fact]
        public void OnCreateStartsBothLayersAndTellsAFreshInstallFromASecondLaunch()
        {
            using (var app = new AppHarness())
            {
                // The database file sits under the harness's own Root, in a Documents folder.
                Assert.Equal(Path.Combine(app.Root, "Documents", "RRC_DB.db"), AppData.DbPath);
                Assert.Equal(EnumPlatform.Android, AppData.ApplicationPlatform);
                Assert.True(AppData.IsAppUpdated);
                var configuration = app.Resolve<IFoundationConfigurationManager>();
                Assert.Equal(1, configuration.AppLaunchCount);
                Assert.Equal(EnumApplication.RRCall, configuration.AppName);
                // ResolveService throws if any registration's dependencies cannot be met, so a
                // broken registration fails the test here.
                foreach (var service in AutofacContainer.IoCContainer.ComponentRegistry.Registrations
                    .SelectMany(registration => registration.Services).OfType<TypedService>())
                {
                    Assert.NotNull(AutofacContainer.IoCContainer.ResolveService(service));
                }

                // Running Start again on the same database file acts as a second launch, which
                // reads the count stored by the first.
                app.Start();

                Assert.False(AppData.IsAppUpdated);
                Assert.Equal(2, app.Resolve<IFoundationConfigurationManager>().AppLaunchCount);
            }
        }
    }
}
