/*
 * Connects to the server collection at the URI given to the constructor and queries builds
 * finished in the last seven days. The query keeps at most one build per definition. Each build is
 * copied into a BuildSpecs, and three summary flags are computed over the list. The finished model
 * replaces BuildSpecsModel only after authentication succeeds. After a failed authentication the
 * property keeps its previous value, which is null before the first success, so GetBuildStatus
 * must run before BuildSpecsModel is read.
 */
using System;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;


namespace TfsBuildMonitor
{
    public class BuildStatusService
    {
        public BuildSpecsModel BuildSpecsModel { get; set; }

        private string TeamFoundationServerName { get; set; }

        public BuildStatusService(string teamFoundationServerName)
        {
            TeamFoundationServerName = teamFoundationServerName;
        }


        public void GetBuildStatus()
        {
            var teamProject = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(TeamFoundationServerName));
            // The window start comes from the local clock, so only builds that finished in the
            // last seven days are returned.
            var minFinishTime = DateTime.Now.AddDays(-7);

            // Any exception during authentication ends the call without a result or an error, and
            // the previously stored model stays in place.
            try
            {
                // Open the connection
                teamProject.Authenticate();
            }
            catch (Exception)
            {
                //If credentials are wrong
                return;
            }

            if (teamProject.HasAuthenticated)
            {
                var service = (IBuildServer)teamProject.GetService(typeof(IBuildServer));
                IBuildDetailSpec buildDetailSpec = service.CreateBuildDetailSpec("*");
                buildDetailSpec.InformationTypes = null;
                buildDetailSpec.MinFinishTime = minFinishTime;
                // Together with FinishTimeDescending, this keeps only the most recently finished
                // build of each definition.
                buildDetailSpec.MaxBuildsPerDefinition = 1;
                buildDetailSpec.QueryOrder = BuildQueryOrder.FinishTimeDescending;
                buildDetailSpec.QueryOptions = QueryOptions.All;
                var detailList = service.QueryBuilds(buildDetailSpec).Builds;

                var buildSpecsModel = new BuildSpecsModel();

                foreach (var buildDetail in detailList)
                {
                    var buildSpecs = new BuildSpecs
                    {
                        BuildPhaseStatus = buildDetail.CompilationStatus,
                        RequestedBy = buildDetail.RequestedBy,
                        TestStatus = buildDetail.TestStatus,
                        BuildDefinitionName = buildDetail.BuildDefinition.Name,
                        BuildFinished = buildDetail.BuildFinished,
                        TeamProject = buildDetail.TeamProject,
                        BuildStatus = buildDetail.Status,
                        BuildStartTime = buildDetail.StartTime
                    };

                    buildSpecsModel.BuildSpecsList.Add(buildSpecs);
                }

                // Any over an empty list gives false and All gives true, so a window with no
                // builds reports succeeded. For example, Failed plus Succeeded gives failed true,
                // in progress false and succeeded false.
                buildSpecsModel.IsBuildFailed = buildSpecsModel.BuildSpecsList.Select(bst => bst.BuildStatus).Any(bst => bst == BuildStatus.Failed); //Red
                buildSpecsModel.IsBuildInProgress = buildSpecsModel.BuildSpecsList.Select(bst => bst.BuildStatus).Any(bst => bst == BuildStatus.InProgress); //Orange
                // PartiallySucceeded counts as success here, so a mix of Succeeded and
                // PartiallySucceeded still sets this flag.
                buildSpecsModel.IsBuildSucceeded = buildSpecsModel.BuildSpecsList.Select(bst => bst.BuildStatus).All(bst => bst == BuildStatus.Succeeded || bst == BuildStatus.PartiallySucceeded); //Green

               // Assigned only after the list and flags are complete, so a reader never sees a
               // half-filled model from this call.
               BuildSpecsModel = buildSpecsModel;
            }
        }
    }
}
