/*
 * Exercises a data service over HTTP, where GET requests fetch entity sets, single entities by key
 * and navigation properties as XML, and POST requests create entities. Get downloads and parses
 * one response. Status turns a failed request into its HTTP status code by reading it from the
 * WebException's response. The write test creates a category and a product, reads each back by the
 * key the service returned, then checks that a DELETE is refused.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests
{
    // The AdventureWorks data service in the running host, over the SQL Server stand-in.
    public class AdventureWorksServiceTests
    {
        /// <summary>
        /// Every path below is appended to this base address, so Products(1) becomes the full
        /// address of the product with key 1.
        /// </summary>
        const string Service = "http://localhost:8088/AdventureWorks.svc/";

        static XElement Get(string path)
        {
            using (WebClient web = new WebClient())
            {
                // DownloadString throws a WebException for an error status, so Get returns only
                // for successful responses.
                return XElement.Parse(web.DownloadString(Service + path));
            }
        }

        static HttpStatusCode Status(string path)
        {
            try
            {
                Get(path);
                return HttpStatusCode.OK;
            }
            catch (WebException e)
            {
                // The status comes from the response attached to the exception, which is how the
                // 404 cases below are observed.
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void ReadsSetsEntitiesAndNavigationProperties()
        {
            Assert.Contains("Mountain Bikes", Get("Categories").Elements("Category").Select(c => (string)c.Element("Name")));
            Assert.Contains("HL Mountain Handlebars", Get("Products").Elements("Product").Select(p => (string)p.Element("Name")));
            Assert.Equal("BK-M82S-38", (string)Get("Products(1)").Element("ProductNumber"));
            Assert.Equal("Mountain Bikes", (string)Get("Products(1)/Category").Element("Name"));
            Assert.Equal(new[] { 1, 2 }, Get("Categories(3)/Products").Elements("Product").Select(p => (int)p.Element("ProductID")));
            Assert.Equal(HttpStatusCode.NotFound, Status("Customers"));
            Assert.Equal(HttpStatusCode.NotFound, Status("Products(999)"));
        }

        [Fact]
        public void PostedCategoryAndProductAreStored()
        {
            // Eight hex digits of a new Guid make the name differ per run, so the read-back checks
            // cannot match an earlier run's rows.
            string name = "Helmets " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (WebClient web = new WebClient())
            {
                XElement category = XElement.Parse(web.UploadString(Service + "Categories", "<Category><Name>" + name + "</Name></Category>"));
                XElement product = XElement.Parse(web.UploadString(Service + "Products", "<Product><Name>" + name + "</Name><ProductNumber>HL-U509</ProductNumber>" +
                    "<StandardCost>13.08</StandardCost><ListPrice>34.99</ListPrice><SellStartDate>2007-07-01T00:00:00</SellStartDate></Product>"));
                // The key comes from the entity the POST returned, so the read-back finds this
                // run's category rather than one with the same name.
                Assert.Equal(name, (string)Get("Categories(" + (int)category.Element("CategoryID") + ")").Element("Name"));
                Assert.Equal(34.99m, (decimal)Get("Products(" + (int)product.Element("ProductID") + ")").Element("ListPrice"));
                // The sets take reads and new entities; a delete is forbidden.
                WebException refused = Assert.Throws<WebException>(() => web.UploadString(Service + "Categories(" + (int)category.Element("CategoryID") + ")", "DELETE", ""));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
        }
    }
}
