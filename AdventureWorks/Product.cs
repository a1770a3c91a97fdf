/*
 * Defines a product entity for the Entity Framework object layer, with six scalar properties held
 * in private fields and one navigation property to its category. Each scalar setter reports the
 * change before and after the field write, so the object context can track edits. The category
 * link lives in the RelationshipManager under the association that Category.Products uses from the
 * other end. Through Category, callers read or replace the related entity; through
 * CategoryReference, they reach the reference object that holds it.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace AdventureWorks
{
[Serializable(), DataContract(IsReference=true), EdmEntityTypeAttribute(NamespaceName="AdventureWorks", Name="Product")]
    public class Product : EntityObject
    {
        
    	/// <summary>
    	/// Entity key field; like the other fields, it is changed only through its property, so
    	/// tracking stays accurate.
    	/// </summary>
    	private int _ProductID;

        private string _Name;

        private string _ProductNumber;

        private decimal _StandardCost;

        private decimal _ListPrice;

        private System.DateTime _SellStartDate;
    	
        /// <summary>
        /// Sets every non-nullable scalar in one call. Each value passes through its setter, so a
        /// null name or product number throws here rather than at save time.
        /// </summary>
        public static Product CreateProduct(int productID, string name, string productNumber, decimal standardCost, decimal listPrice, System.DateTime sellStartDate)
        {
            Product product = new Product();
            product.ProductID = productID;
            product.Name = name;
            product.ProductNumber = productNumber;
            product.StandardCost = standardCost;
            product.ListPrice = listPrice;
            product.SellStartDate = sellStartDate;
            return product;
        }

        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public int ProductID
        {
            get
            {
                return this._ProductID;
            }
            set
            {
                // Notification must precede the write so the tracker records the value being
                // replaced.
                this.ReportPropertyChanging("ProductID");
                this._ProductID = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ProductID");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // Passing false rejects null: the call throws instead of storing it.
                this._Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string ProductNumber
        {
            get
            {
                return this._ProductNumber;
            }
            set
            {
                this.ReportPropertyChanging("ProductNumber");
                // Same non-nullable rule as Name, so both strings must be supplied before the
                // entity can be created.
                this._ProductNumber = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ProductNumber");
            }
        }

        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public decimal StandardCost
        {
            get
            {
                return this._StandardCost;
            }
            set
            {
                this.ReportPropertyChanging("StandardCost");
                // Value types cannot be null, so this overload only returns the value and adds no
                // null check.
                this._StandardCost = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("StandardCost");
            }
        }

        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public decimal ListPrice
        {
            get
            {
                return this._ListPrice;
            }
            set
            {
                this.ReportPropertyChanging("ListPrice");
                this._ListPrice = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ListPrice");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public System.DateTime SellStartDate
        {
            get
            {
                return this._SellStartDate;
            }
            set
            {
                this.ReportPropertyChanging("SellStartDate");
                // The DateTime is stored as given; no time zone or kind conversion happens here.
                this._SellStartDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SellStartDate");
            }
        }

        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("AdventureWorks", "FK_Product_ProductCategory_ProductCategoryID", "Category")]
        [Browsable(false)]
        [XmlIgnore()]
        [SoapIgnore()]
        public Category Category
        {
            get
            {
                // Yields null when no category is linked or the reference is not loaded. Assigning
                // through the setter moves the product to another category on both ends of the
                // association.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Category>("AdventureWorks.FK_Product_ProductCategory_ProductCategoryID", "Category").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Category>("AdventureWorks.FK_Product_ProductCategory_ProductCategoryID", "Category").Value = value;
            }
        }

        [DataMember()]
        [Browsable(false)]
        public EntityReference<Category> CategoryReference
        {
            get
            {
                // Returns the same reference object whose Value the Category property reads, so
                // callers can load it before reading Category.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Category>("AdventureWorks.FK_Product_ProductCategory_ProductCategoryID", "Category");
            }
            set
            {
                // A null assignment is skipped, so the existing reference stays attached.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Category>("AdventureWorks.FK_Product_ProductCategory_ProductCategoryID", "Category", value);
                }
            }
        }
    }
}
