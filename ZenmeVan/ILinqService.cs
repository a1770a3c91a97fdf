/*
 * Declares the WCF operations: listing regions and territories, saving a region, and filtering
 * regions by a predicate sent as serialized expression XML.
 */
namespace ZenmeVan
{
    #region

    using System.Collections.Generic;
    using System.ServiceModel;

    #endregion

    [ServiceContract]
    public interface ILinqService
    {
        #region Public Methods and Operators

        [OperationContract]
        IList<Region> GetRegions();

        [OperationContract]
        IList<Region> GetFilteredRegions(string xmlExpression);

        [OperationContract]
        IList<Territory> GetTerritories();

        [OperationContract]
        void SaveRegion(Region product);

        #endregion
    }
}
