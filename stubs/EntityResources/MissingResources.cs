/*
 * Stand-in for the resources of System.Data.Entity: Mono's build of that assembly carries none (no
 * model schemas, no SqlClient provider manifest), so Entity Framework can load no model. This
 * assembly holds plain replacements, and Supply hands them on whenever System.Data.Entity asks
 * for one that it lacks.
 */
using System;

namespace EntityResources
{
    public static class MissingResources
    {
        public static void Supply()
        {
            AppDomain.CurrentDomain.ResourceResolve += (sender, e) =>
                Array.IndexOf(typeof(MissingResources).Assembly.GetManifestResourceNames(), e.Name) >= 0 ? typeof(MissingResources).Assembly : null;
        }
    }
}
