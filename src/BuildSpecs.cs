/*
 * Holds one build's compile and test phase results, overall status, finished flag, definition
 * name, team project, requester and start time, as copied by BuildStatusService from a queried
 * build.
 */
using System;
using Microsoft.TeamFoundation.Build.Client;

namespace TfsBuildMonitor
{
    public class BuildSpecs
    {
        #region Props

        public BuildPhaseStatus BuildPhaseStatus { get; set; }

        public BuildPhaseStatus TestStatus { get; set; }

        public BuildStatus BuildStatus { get; set; }

        public bool BuildFinished { get; set; }

        public string BuildDefinitionName { get; set; }

        public string TeamProject { get; set; }

        public string RequestedBy { get; set; }

        public DateTime BuildStartTime { get; set; }

        #endregion
    }
}
