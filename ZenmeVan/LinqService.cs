/*
 * Implements the region service over a LINQ to SQL Northwind data context, opening a new context
 * in each operation. A filter arrives as XML and is rebuilt into a Region predicate by
 * ExpressionTreeSerializer. The nested visitor then checks it before it is handed to Where, so the
 * query runs only if every type the filter touches is allowed.
 */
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
            return db.Regions.ToList();
        }

        public IList<Region> GetFilteredRegions(string xmlExpression)
        {
            var db = new NorthwindDataContext();
            var expression = this.DeserializeExpression(xmlExpression);
            var filteredRegions = db.Regions.Where(expression);
            return filteredRegions.ToList();
        }
        
        public IList<Territory> GetTerritories()
        {
            var db = new NorthwindDataContext();
            var loadOptions = new System.Data.Linq.DataLoadOptions();
            // Loads each territory's Region in the same query, so the returned territories carry
            // their region.
            loadOptions.LoadWith<Territory>(territory => territory.Region);
            db.LoadOptions = loadOptions;
            return db.Territories.ToList();
        }

        public void SaveRegion(Region region)
        {
            var db = new NorthwindDataContext();
            var regions = db.Regions;
            // A region whose RegionID already exists is attached as modified and updated; any
            // other region is inserted.
            if (regions.Any(dbRegion => dbRegion.RegionID == region.RegionID))
            {
                regions.Attach(region, true);
            }
            else
            {
                regions.InsertOnSubmit(region);
            }
            db.SubmitChanges();
        }

        #endregion

        #region Methods

        private Expression<Func<Region, bool>> DeserializeExpression(string xmlExpression)
        {
            var reader = new StringReader(xmlExpression);
            // as yields null when the XML's root is not a lambda of exactly
            // Expression<Func<Region, bool>>.
            var expression = ExpressionTreeSerializer.DeserializeExpression(XmlReader.Create(reader)) as Expression<Func<Region, bool>>;
            // The visitor only returns or throws, and its result is not used. It must run before
            // Where so that no disallowed member reaches the query provider.
            new FilterCheck().Visit(expression);
            return expression;
        }

        // The filter is built by the client: before the query compiles or runs any part of it, each
        // member, method and constant must belong to the region or to the simple types that a filter compares.
        private class FilterCheck : ExpressionVisitor
        {
            /// <summary>
            /// Arrays count as their element type and constructed generics as their definition, so
            /// List&lt;&gt; and Nullable&lt;&gt; are listed open. Primitives and enums pass without
            /// being listed.
            /// </summary>
            private static readonly Type[] AllowedTypes =
                { typeof(Region), typeof(string), typeof(decimal), typeof(DateTime), typeof(Guid), typeof(Math), typeof(Enumerable), typeof(Nullable<>), typeof(List<>) };

            /// <summary>
            /// Checks generic arguments recursively before the definition. List&lt;int&gt; passes
            /// because int is primitive and List&lt;&gt; is listed, IEnumerable&lt;int&gt; fails on
            /// IEnumerable&lt;&gt;, and Region[] is checked as Region.
            /// </summary>
            private static void Check(Type type)
            {
                if (type.IsArray)
                {
                    type = type.GetElementType();
                }
                if (type.IsGenericType)
                {
                    Array.ForEach(type.GetGenericArguments(), Check);
                    type = type.GetGenericTypeDefinition();
                }
                if (!type.IsPrimitive && !type.IsEnum && Array.IndexOf(AllowedTypes, type) < 0)
                {
                    throw new NotSupportedException("A filter may not use " + type + ".");
                }
            }

            protected override Expression VisitMember(MemberExpression node)
            {
                // Checks where the member is declared, so r.RegionID passes through Region and
                // s.Length through string.
                Check(node.Member.DeclaringType);
                return base.VisitMember(node);
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                Check(node.Method.DeclaringType);
                // Generic method arguments are checked too, so Enumerable.Contains<int> passes but
                // Contains over an element type outside the list does not.
                Array.ForEach(node.Method.GetGenericArguments(), Check);
                return base.VisitMethodCall(node);
            }

            protected override Expression VisitBinary(BinaryExpression node)
            {
                // Method is non-null only for operator methods, such as String.op_Equality behind
                // string ==; built-in numeric operators have none.
                if (node.Method != null)
                {
                    Check(node.Method.DeclaringType);
                }
                return base.VisitBinary(node);
            }

            protected override Expression VisitUnary(UnaryExpression node)
            {
                if (node.Method != null)
                {
                    Check(node.Method.DeclaringType);
                }
                return base.VisitUnary(node);
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                // Constants are checked by their static type, which for a list sent by the client
                // is the List<T> type recorded in its XML.
                Check(node.Type);
                return base.VisitConstant(node);
            }
        }

        #endregion
    }
}
