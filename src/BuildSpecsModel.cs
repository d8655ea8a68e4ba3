/*
 * Collects one BuildSpecs entry per build and three summary flags computed from them; the
 * constructor starts an empty list so entries can be added without a null check.
 */
using System.Collections.Generic;

namespace TfsBuildMonitor
{
    public class BuildSpecsModel
    {
        public BuildSpecsModel()
        {
            BuildSpecsList = new List<BuildSpecs>();
        }

        #region Props

        public List<BuildSpecs> BuildSpecsList { get; set; }
        public bool IsBuildFailed { get; set; }
        public bool IsBuildInProgress { get; set; }
        public bool IsBuildSucceeded { get; set; }

        #endregion
    }
}
