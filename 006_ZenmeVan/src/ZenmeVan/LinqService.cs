namespace ZenmeVan
{
    #region

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Xml;

    using ExpressionSerializer;

    #endregion

    public class LinqService : ILinqService
    {
        #region Public Methods and Operators

        public IList<Region> GetRegions()
        {
            var db = new NorthwindDataContext();
            var regions = db.Regions;
            return regions.ToList();
        }

        public IList<Region> GetFilteredRegions(string xmlExpression)
        {
            var db = new NorthwindDataContext();
            var t = db.Regions;
            var expression = this.DeserializeExpression(xmlExpression);
            var filteredRegions = t.Where(expression);
            return filteredRegions.ToList();
        }
        
        public IList<Territory> GetTerritories()
        {
            var db = new NorthwindDataContext();
            
            var t = db.Territories;


            var dlo = new System.Data.Linq.DataLoadOptions();
            
            dlo.LoadWith<Territory>(territory => territory.Region);
            db.LoadOptions = dlo;
            return
                t.ToList();
        }

        public void SaveRegion(Region region)
        {
            var db = new NorthwindDataContext();
            var t = db.Regions;
            if (t.Any(dbRegion => dbRegion.RegionID == region.RegionID))
            {
                t.Attach(region, true);
            }
            else
            {
                t.InsertOnSubmit(region);
            }
            db.SubmitChanges();
        }

        #endregion

        #region Methods

        private Expression<Func<Region, bool>> DeserializeExpression(string xmlExpression)
        {
            var reader = new StringReader(xmlExpression);
            return ExpressionTreeSerializer.DeserializeExpression(XmlReader.Create(reader)) as Expression<Func<Region, bool>>;
        }

        #endregion
    }
}
