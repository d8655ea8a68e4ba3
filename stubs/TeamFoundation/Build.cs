// Stand-in for the TFS build client (Microsoft.TeamFoundation.Build.Client): queries the builds
// file that the collection names. Fields of a line, separated by ';': definition; team project;
// status; compilation status; test status; requested by; started (minutes before now); finished
// (minutes before now, empty while the build runs). Lines that start with # are comments.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.Build.Client
{
    #region Enums

    /// <summary>
    /// Outcome of one phase (compilation, tests) of a build.
    /// </summary>
    public enum BuildPhaseStatus
    {
        Unknown,
        Failed,
        Succeeded
    }

    /// <summary>
    /// Overall state of a build.
    /// </summary>
    public enum BuildStatus
    {
        InProgress,
        Succeeded,
        PartiallySucceeded,
        Failed
    }

    /// <summary>
    /// Order of the builds in a query result.
    /// </summary>
    public enum BuildQueryOrder
    {
        FinishTimeDescending
    }

    /// <summary>
    /// Which related objects a query fetches with the builds.
    /// </summary>
    public enum QueryOptions
    {
        All
    }

    #endregion

    /// <summary>
    /// The build service of a team project collection.
    /// </summary>
    public interface IBuildServer
    {
        /// <summary>
        /// A query for the builds of one team project, or of all of them with "*".
        /// </summary>
        IBuildDetailSpec CreateBuildDetailSpec(string teamProject);

        /// <summary>
        /// Runs the query.
        /// </summary>
        BuildQueryResult QueryBuilds(IBuildDetailSpec buildDetailSpec);
    }

    /// <summary>
    /// What a build query asks for.
    /// </summary>
    public interface IBuildDetailSpec
    {
        string TeamProject { get; }
        string[] InformationTypes { get; set; }
        DateTime MinFinishTime { get; set; }
        int MaxBuildsPerDefinition { get; set; }
        BuildQueryOrder QueryOrder { get; set; }
        QueryOptions QueryOptions { get; set; }
    }

    /// <summary>
    /// The builds that a query found.
    /// </summary>
    public class BuildQueryResult
    {
        public BuildDetail[] Builds { get; set; }
    }

    /// <summary>
    /// A build definition.
    /// </summary>
    public class BuildDefinition
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// One build.
    /// </summary>
    public class BuildDetail
    {
        public BuildDefinition BuildDefinition { get; set; }
        public string TeamProject { get; set; }
        public BuildStatus Status { get; set; }
        public BuildPhaseStatus CompilationStatus { get; set; }
        public BuildPhaseStatus TestStatus { get; set; }
        public string RequestedBy { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? FinishTime { get; set; }
        public bool BuildFinished => FinishTime.HasValue;
    }

    internal class BuildDetailSpec : IBuildDetailSpec
    {
        public string TeamProject { get; set; }
        public string[] InformationTypes { get; set; }
        public DateTime MinFinishTime { get; set; }
        public int MaxBuildsPerDefinition { get; set; } = int.MaxValue;
        public BuildQueryOrder QueryOrder { get; set; }
        public QueryOptions QueryOptions { get; set; }
    }

    internal class BuildServer : IBuildServer
    {
        private readonly string _buildsFile;

        public BuildServer(string buildsFile)
        {
            _buildsFile = buildsFile;
        }

        public IBuildDetailSpec CreateBuildDetailSpec(string teamProject)
        {
            return new BuildDetailSpec { TeamProject = teamProject };
        }

        public BuildQueryResult QueryBuilds(IBuildDetailSpec buildDetailSpec)
        {
            var now = DateTime.Now;
            var builds = File.ReadLines(_buildsFile)
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                .Select(line => ReadBuild(line.Split(';'), now))
                .Where(build => buildDetailSpec.TeamProject == "*" || build.TeamProject == buildDetailSpec.TeamProject)
                .Where(build => !build.BuildFinished || build.FinishTime >= buildDetailSpec.MinFinishTime)
                // FinishTimeDescending: running builds have no finish time yet, so they come first.
                .OrderByDescending(build => build.FinishTime ?? DateTime.MaxValue)
                .GroupBy(build => build.TeamProject + ";" + build.BuildDefinition.Name)
                .SelectMany(definition => definition.Take(buildDetailSpec.MaxBuildsPerDefinition))
                .OrderByDescending(build => build.FinishTime ?? DateTime.MaxValue);

            return new BuildQueryResult { Builds = builds.ToArray() };
        }

        private static BuildDetail ReadBuild(string[] fields, DateTime now)
        {
            var finished = fields[7].Trim();

            return new BuildDetail
            {
                BuildDefinition = new BuildDefinition { Name = fields[0].Trim() },
                TeamProject = fields[1].Trim(),
                Status = Enum.Parse<BuildStatus>(fields[2].Trim()),
                CompilationStatus = Enum.Parse<BuildPhaseStatus>(fields[3].Trim()),
                TestStatus = Enum.Parse<BuildPhaseStatus>(fields[4].Trim()),
                RequestedBy = fields[5].Trim(),
                StartTime = now.AddMinutes(-double.Parse(fields[6], CultureInfo.InvariantCulture)),
                FinishTime = finished.Length == 0 ? null : now.AddMinutes(-double.Parse(finished, CultureInfo.InvariantCulture))
            };
        }
    }
}
