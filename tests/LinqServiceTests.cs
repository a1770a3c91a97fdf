/*
 * Calls a LINQ service over a basic HTTP channel and checks regions, filtered regions, territories
 * and region saves against the seeded data. Filters travel as XML: Serialize writes a region
 * predicate with the expression serializer, and the service receives only the string. Each call to
 * Service builds a fresh channel factory and channel. The save test inserts a region under a
 * random id and then updates it, so the other tests accept extra regions beside the seeded four.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.Text;
using System.Xml;
using ExpressionSerializer;
using ZenmeVan;
using Xunit;

namespace Backend.Tests
{
    // ZenmeVan's LinqService in the running host, over Northwind in the SQL Server stand-in.
    public class LinqServiceTests
    {
        static ILinqService Service()
        {
            return new ChannelFactory<ILinqService>(new BasicHttpBinding(), "http://localhost:8080/LinqService").CreateChannel();
        }

        static string Serialize(Expression<Func<Region, bool>> filter)
        {
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml))
            {
                ExpressionTreeSerializer.Serialize(filter, writer);
            }
            return xml.ToString();
        }

        [Fact]
        public void GetRegionsReturnsTheSeededRegions()
        {
            // Superset is used rather than Equal, since regions saved by earlier runs stay in the
            // table; Trim drops any trailing spaces on the description.
            Assert.Superset(new[] { "1 Eastern", "2 Western", "3 Northern", "4 Southern" }.ToHashSet(),
                Service().GetRegions().Select(r => r.RegionID + " " + r.RegionDescription.Trim()).ToHashSet());
        }

        [Fact]
        public void GetFilteredRegionsFiltersInTheQuery()
        {
            int limit = 2;
            // The captured limit travels inside the serialized filter; ordering first makes the
            // comparison independent of the order the service returns rows in.
            Assert.Equal(new[] { 1, 2 }, Service().GetFilteredRegions(Serialize(r => r.RegionID <= limit)).Select(r => r.RegionID).OrderBy(id => id));
            Assert.Equal(new[] { 3 }, Service().GetFilteredRegions(Serialize(r => r.RegionDescription.StartsWith("North"))).Select(r => r.RegionID));
            // The filter is the client's: another type's method is refused before the query runs it.
            Assert.ThrowsAny<FaultException>(() => Service().GetFilteredRegions(Serialize(r => r.RegionDescription.StartsWith(Path.GetTempPath()))));
        }

        [Fact]
        public void GetTerritoriesBringsEachRegion()
        {
            var territories = Service().GetTerritories();
            Assert.NotEmpty(territories);
            Assert.All(territories, t => Assert.Equal(t.RegionID, t.Region.RegionID));
            // Territory 02116 is expected under the Eastern region, reached through the Region
            // property that each territory carries.
            Assert.Equal("Eastern", territories.Single(t => t.TerritoryID == "02116").Region.RegionDescription.Trim());
        }

        [Fact]
        public void SaveRegionInsertsAndUpdates()
        {
            ILinqService service = Service();
            // The id falls between 100 and 100099, above the seeded ids, so the first save
            // inserts; saving the fetched region again updates it.
            int id = 100 + new Random().Next(100000);
            service.SaveRegion(new Region { RegionID = id, RegionDescription = "Central" });
            Region saved = service.GetRegions().Single(r => r.RegionID == id);
            saved.RegionDescription = "Midwest";
            service.SaveRegion(saved);
            Assert.Equal("Midwest", service.GetRegions().Single(r => r.RegionID == id).RegionDescription.Trim());
        }

        [Fact]
        public void MalformedFilterReachesTheCallerAsAFault()
        {
            // A cut-off XML string must reach the client as a SOAP fault.
            Assert.ThrowsAny<FaultException>(() => Service().GetFilteredRegions("<LambdaExpression"));
        }
    }
}
