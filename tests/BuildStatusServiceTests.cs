/*
 * Checks the build query and the model's flags by writing builds to a temporary file and passing
 * that file's URI to BuildStatusService as the server URL.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TfsBuildMonitor.Tests
{
    public class BuildStatusServiceTests
    {
        [Fact]
        public void GetBuildStatusKeepsTheLatestBuildOfEachDefinitionOfTheLastSevenDays()
        {
            // The fields are definition, project, status, compilation, tests, requester, minutes
            // since start and minutes since finish, where an empty last field marks a running
            // build. The running Firmware build replaces its failed predecessor. Nightly finished
            // 11990 minutes ago, past 7 × 1440 = 10080, so it drops out, and the # line is
            // skipped.
            var service = new BuildStatusService(WriteBuilds(
                "Firmware; Robotics; Failed; Failed; Unknown; Anna; 130; 120",
                "Firmware; Robotics; InProgress; Unknown; Unknown; Bert; 5;",
                "Nightly; Monitoring; Failed; Failed; Unknown; Carla; 12000; 11990",
                "# Broken; Monitoring; Failed; Failed; Unknown; Carla; 10; 5",
                "Motor Control; Robotics; Succeeded; Succeeded; Succeeded; Anna; 300; 280"));

            service.GetBuildStatus();

            var builds = service.BuildSpecsModel.BuildSpecsList;
            Assert.Equal(new[] { "Firmware", "Motor Control" }, builds.Select(build => build.BuildDefinitionName));
            Assert.False(builds[0].BuildFinished);
            Assert.Equal("Bert", builds[0].RequestedBy);
            Assert.True(builds[1].BuildFinished);
            // Only the latest Firmware build counts, so its earlier failure leaves IsBuildFailed
            // false.
            Assert.False(service.BuildSpecsModel.IsBuildFailed);
            Assert.True(service.BuildSpecsModel.IsBuildInProgress);
            Assert.False(service.BuildSpecsModel.IsBuildSucceeded);
        }

        /// <summary>
        /// The second build's test phase failed in both rows, yet its overall status decides, and
        /// PartiallySucceeded counts as succeeded.
        /// </summary>
        [Theory]
        [InlineData("Succeeded", "PartiallySucceeded", false, true)]
        [InlineData("Succeeded", "Failed", true, false)]
        public void GetBuildStatusSetsTheFailedAndSucceededFlags(string firstStatus, string secondStatus, bool failed, bool succeeded)
        {
            var service = new BuildStatusService(WriteBuilds(
                $"Motor Control; Robotics; {firstStatus}; Succeeded; Succeeded; Anna; 300; 280",
                $"Dashboard; Monitoring; {secondStatus}; Succeeded; Failed; Carla; 90; 80"));

            service.GetBuildStatus();

            Assert.Equal(failed, service.BuildSpecsModel.IsBuildFailed);
            Assert.False(service.BuildSpecsModel.IsBuildInProgress);
            Assert.Equal(succeeded, service.BuildSpecsModel.IsBuildSucceeded);
        }

        [Fact]
        public void GetBuildStatusLeavesTheModelNullWhenTheServerCannotBeRead()
        {
            // This names a file that is never written, so connecting throws, and GetBuildStatus is
            // expected to leave the model null without throwing.
            var service = new BuildStatusService(new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt")).AbsoluteUri);

            service.GetBuildStatus();

            Assert.Null(service.BuildSpecsModel);
        }

        /// <summary>
        /// A fresh GUID name keeps each test's file apart, and the URI's local path leads the
        /// client back to this file.
        /// </summary>
        internal static string WriteBuilds(params string[] lines)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllLines(path, lines);
            return new Uri(path).AbsoluteUri;
        }
    }
}
