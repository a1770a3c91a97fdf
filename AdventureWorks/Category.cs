/*
 * Defines a category entity for the Entity Framework object layer. Its key and name sit in private
 * fields, and each setter wraps the write in change-tracking notifications. Relationships are not
 * kept in fields: every navigation property asks the entity's RelationshipManager for the end
 * named by an association and a role. One self-referencing association links a category to its
 * parent and its children. Another links it to its products, and Product.Category holds the
 * opposite end of that one.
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
[Serializable(), EdmEntityTypeAttribute(NamespaceName="AdventureWorks", Name="Category"), DataContract(IsReference=true)]
    public class Category : EntityObject
    {

    	/// <summary>
    	/// Backing field for the entity key; it is written only through the CategoryID setter, so
    	/// the change tracker sees each write.
    	/// </summary>
    	private int _CategoryID;

        private string _Name;
    	
        /// <summary>
        /// Builds a detached category with both non-nullable values set. Because it assigns through
        /// the property setters, change notifications fire and a null name throws, just as a later
        /// assignment would.
        /// </summary>
        public static Category CreateCategory(int categoryID, string name)
        {
            Category category = new Category();
            category.CategoryID = categoryID;
            category.Name = name;
            return category;
        }

        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public int CategoryID
        {
            get
            {
                return this._CategoryID;
            }
            set
            {
                // Announcing the change before the write lets the tracker capture the original
                // value. ReportPropertyChanged after the write completes the pair, so this order
                // must be kept.
                this.ReportPropertyChanging("CategoryID");
                this._CategoryID = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CategoryID");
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
                // The false argument marks the value as non-nullable, so assigning null throws
                // instead of being stored.
                this._Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }

        [Browsable(false)]
        [EdmRelationshipNavigationPropertyAttribute("AdventureWorks", "FK_Product_ProductCategory_ProductCategoryID", "Product")]
        [DataMember()]
        [XmlIgnore()]
        [SoapIgnore()]
        public EntityCollection<Product> Products
        {
            get
            {
                // The association name is passed fully qualified with its namespace, and the role
                // string must match the role in the attribute above; a mismatch fails only at
                // runtime.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Product>("AdventureWorks.FK_Product_ProductCategory_ProductCategoryID", "Product");
            }
            set
            {
                // Null is ignored, so assigning null never detaches or clears the relationship; a
                // non-null collection is attached as this end of the association.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Product>("AdventureWorks.FK_Product_ProductCategory_ProductCategoryID", "Product", value);
                }
            }
        }

        [EdmRelationshipNavigationPropertyAttribute("AdventureWorks", "FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ChildCategory")]
        [XmlIgnore()]
        [Browsable(false)]
        [SoapIgnore()]
        [DataMember()]
        public EntityCollection<Category> ChildCategories
        {
            get
            {
                // Same association as ParentCategory, seen from the other role: categories listed
                // here have this one as their parent.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Category>("AdventureWorks.FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ChildCategory");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Category>("AdventureWorks.FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ChildCategory", value);
                }
            }
        }

        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("AdventureWorks", "FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ParentCategory")]
        [XmlIgnore()]
        [SoapIgnore()]
        [Browsable(false)]
        public Category ParentCategory
        {
            get
            {
                // Returns the loaded parent, or null when the category has no parent or the
                // reference has not been loaded yet.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Category>("AdventureWorks.FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ParentCategory").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Category>("AdventureWorks.FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ParentCategory").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember()]
        public EntityReference<Category> ParentCategoryReference
        {
            get
            {
                // Exposes the reference object itself so callers can load or inspect it;
                // ParentCategory only reads and writes its Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Category>("AdventureWorks.FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ParentCategory");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Category>("AdventureWorks.FK_ProductCategory_ProductCategory_ParentProductCategoryID_ProductCategoryID", "ParentCategory", value);
                }
            }
        }
    }
}
