/*
 * An Entity Framework object context over the container AdventureWorksContext, with Product and
 * Category entity sets. The assembly attributes above declare that a category has many products
 * and that categories form a parent and child tree. Each constructor only chooses how the
 * connection is found: a named connection string in the configuration file, a given string, or an
 * existing EntityConnection. The query properties build their ObjectQuery on first use and reuse
 * it, and the AddTo methods queue new entities that are inserted when SaveChanges runs.
 */
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Data.Metadata.Edm;

[assembly: EdmSchemaAttribute()]
[assembly: EdmRelationshipAttribute("AdventureWorks", "FK_Product_ProductCategory_ProductCategoryID", "Category", RelationshipMultiplicity.ZeroOrOne, typeof(AdventureWorks.Category), "Product", RelationshipMultiplicity.Many, typeof(AdventureWorks.Product))]
[assembly: EdmRelationshipAttribute("AdventureWorks", "FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ParentCategory", RelationshipMultiplicity.ZeroOrOne, typeof(AdventureWorks.Category), "ChildCategory", RelationshipMultiplicity.Many, typeof(AdventureWorks.Category))]

namespace AdventureWorks
{
    public class AdventureWorksContext : ObjectContext
    {
        
        /// <summary>
        /// Built on the first read of Products or Categories and reused for the life of the
        /// context.
        /// </summary>
        private ObjectQuery<Product> _Products;
        private ObjectQuery<Category> _Categories;

        public AdventureWorksContext()
            : base("name=AdventureWorksContext", "AdventureWorksContext")
        {
        }

        public AdventureWorksContext(string connectionString)
            : base(connectionString, "AdventureWorksContext")
        {
        }

        public AdventureWorksContext(EntityConnection connection)
            : base(connection, "AdventureWorksContext")
        {
        }

        [Browsable(false)]
        public ObjectQuery<Product> Products
        {
            get
            {
                if ((this._Products == null))
                {
                    this._Products = base.CreateQuery<Product>("[Products]");
                }
        		return this._Products;
            }
        }

        [Browsable(false)]
        public ObjectQuery<Category> Categories
        {
            get
            {
                if ((this._Categories == null))
                {
                    this._Categories = base.CreateQuery<Category>("[Categories]");
                }
        		return this._Categories;
            }
        }
        
        /// <summary>
        /// The DataService stub looks this method up by AddTo plus the set name and passes it the
        /// entity read from a POST, so renaming it stops inserts into that set.
        /// </summary>
        public void AddToProducts(Product product)
        {
            base.AddObject("Products", product);
        }

        public void AddToCategories(Category category)
        {
            base.AddObject("Categories", category);
        }
    }
}
