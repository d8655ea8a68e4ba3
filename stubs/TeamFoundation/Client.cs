// Stand-in for the TFS client (Microsoft.TeamFoundation.Client): a team project collection
// whose "server" is a text file named by the collection URI (file:///...), one build a line.
using System;
using System.IO;
using Microsoft.TeamFoundation.Build.Client;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// Hands out the team project collection for a URI.
    /// </summary>
    public static class TfsTeamProjectCollectionFactory
    {
        /// <summary>
        /// Returns the collection whose builds file the URI names; nothing is read yet.
        /// </summary>
        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri uri)
        {
            return new TfsTeamProjectCollection(uri.LocalPath);
        }
    }

    /// <summary>
    /// A team project collection backed by a builds file.
    /// </summary>
    public class TfsTeamProjectCollection
    {
        private readonly string _buildsFile;

        internal TfsTeamProjectCollection(string buildsFile)
        {
            _buildsFile = buildsFile;
        }

        /// <summary>
        /// True once Authenticate has succeeded.
        /// </summary>
        public bool HasAuthenticated { get; private set; }

        /// <summary>
        /// Connects to the collection; throws when the builds file is not there.
        /// </summary>
        public void Authenticate()
        {
            if (!File.Exists(_buildsFile))
            {
                throw new FileNotFoundException("No team foundation server at " + _buildsFile, _buildsFile);
            }

            HasAuthenticated = true;
        }

        /// <summary>
        /// Answers IBuildServer; any other service type gives null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IBuildServer) ? new BuildServer(_buildsFile) : null;
        }
    }
}
