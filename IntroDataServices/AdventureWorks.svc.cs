/*
 * Publishes the entity context as a WCF Data Services endpoint. The runtime calls
 * InitializeService once to set access rules.
 */
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.Data.Services;
using System.Data.Services.Common;
using AdventureWorks;

namespace IntroDataServices
{
	public class AdventureWorks : DataService<AdventureWorksContext>
	{
		public static void InitializeService(IDataServiceConfiguration config)
		{
			// AllRead permits queries, and WriteAppend adds inserts only, so updates and deletes
			// on this set are refused.
			config.SetEntitySetAccessRule("Categories", EntitySetRights.AllRead | EntitySetRights.WriteAppend);
			config.SetEntitySetAccessRule("Products", EntitySetRights.AllRead | EntitySetRights.WriteAppend);
		}
	}
}
