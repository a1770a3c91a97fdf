/*
 * Maps the Northwind Region and Territories tables for LINQ to SQL and marks the same entities for
 * data contract serialization. The context hands out typed tables through GetTable, and each
 * entity raises a changing event before and a changed event after every real value change, which
 * is how edits are noticed. Territory refers to its Region through an EntityRef matched on
 * RegionID: setting Region copies its key, while setting RegionID directly is refused once a
 * Region is loaded or assigned. Serialization callbacks set a flag so that an unloaded Region is
 * written as absent.
 */
#pragma warning disable 1591

namespace ZenmeVan
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using System;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="Northwind")]
	public class NorthwindDataContext : System.Data.Linq.DataContext
	{
		/// <summary>
		/// One attribute-based mapping source, shared by every context built with the first three
		/// constructors, reads the Table, Column and Association attributes on the entity classes
		/// below.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		/// <summary>
		/// Takes its connection string from the application settings.
		/// </summary>
		public NorthwindDataContext() : 
				base(global::ZenmeVan.Properties.Settings.Default.NorthwindConnectionString, mappingSource)
		{
		}

		public NorthwindDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}

		public NorthwindDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}

		/// <summary>
		/// The parameter hides the static field, so the caller's mapping source is the one passed
		/// on.
		/// </summary>
		public NorthwindDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}

		public NorthwindDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}

		/// <summary>
		/// Each read asks the context for its table; queries over it are translated to SQL against
		/// dbo.Region.
		/// </summary>
		public System.Data.Linq.Table<Region> Regions
		{
			get
			{
				return this.GetTable<Region>();
			}
		}

		public System.Data.Linq.Table<Territory> Territories
		{
			get
			{
				return this.GetTable<Territory>();
			}
		}
	}

	#region Entities
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Region")]
	[DataContract]
	public class Region : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// A single args object with an empty property name is reused for every changing event,
		/// because the event never says which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _RegionID;
		
		private string _RegionDescription;
		
		private System.Data.Linq.Binary _timestamp;

		public Region()
		{
			Initialize();
		}

		[DataMember(Order=1)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RegionID", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int RegionID
		{
			get
			{
				return this._RegionID;
			}
			set
			{
				// Assigning the value already held raises no events, so the entity is not seen as
				// changed.
				if ((this._RegionID != value))
				{
					this.SendPropertyChanging();
					this._RegionID = value;
					this.SendPropertyChanged("RegionID");
				}
			}
		}

		[DataMember(Order=2)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RegionDescription", DbType="NChar(50) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string RegionDescription
		{
			get
			{
				return this._RegionDescription;
			}
			set
			{
				if ((this._RegionDescription != value))
				{
					this.SendPropertyChanging();
					this._RegionDescription = value;
					this.SendPropertyChanged("RegionDescription");
				}
			}
		}
		
		/// <summary>
		/// The database generates this rowversion; IsVersion makes it the concurrency token and
		/// AutoSync.Always reads it back after each insert and update. Because every other column
		/// uses UpdateCheck.Never, conflicts are detected through this value alone.
		/// </summary>
		[DataMember(Order=3)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary timestamp
		{
			get
			{
				return this._timestamp;
			}
			set
			{
				if ((this._timestamp != value))
				{
					this.SendPropertyChanging();
					this._timestamp = value;
					this.SendPropertyChanged("timestamp");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before the field is written, so a listener can still see the old value.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		/// <summary>
		/// Empty, but called from both the constructor and OnDeserializing, since deserialization
		/// does not run the constructor.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// The serializer calls this before it fills the members.
		/// </summary>
		[OnDeserializing()]
        [EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Territories")]
	[DataContract]
	public class Territory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _TerritoryID;
		
		private string _TerritoryDescription;
		
		private int _RegionID;
		
		private System.Data.Linq.Binary _timestamp;
		
		private EntityRef<Region> _Region;
		
		/// <summary>
		/// True only between OnSerializing and OnSerialized; the Region getter reads it.
		/// </summary>
		private bool serializing;

		public Territory()
		{
			Initialize();
		}

		private void Initialize()
		{
			// Resets the reference to its default, with nothing loaded or assigned; after
			// deserialization this is the only initialisation it receives.
			this._Region = default(EntityRef<Region>);
		}

		[OnDeserializing()]
        [EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}

		[OnSerializing()]
        [EditorBrowsable(EditorBrowsableState.Never)]
		public void OnSerializing(StreamingContext context)
		{
			this.serializing = true;
		}

		[OnSerialized()]
        [EditorBrowsable(EditorBrowsableState.Never)]
		public void OnSerialized(StreamingContext context)
		{
			this.serializing = false;
		}

		[DataMember(Order=1)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TerritoryID", DbType="NVarChar(20) NOT NULL", CanBeNull=false, IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public string TerritoryID
		{
			get
			{
				return this._TerritoryID;
			}
			set
			{
				if ((this._TerritoryID != value))
				{
					this.SendPropertyChanging();
					this._TerritoryID = value;
					this.SendPropertyChanged("TerritoryID");
				}
			}
		}
		
		[DataMember(Order=2)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TerritoryDescription", DbType="NChar(50) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string TerritoryDescription
		{
			get
			{
				return this._TerritoryDescription;
			}
			set
			{
				if ((this._TerritoryDescription != value))
				{
					this.SendPropertyChanging();
					this._TerritoryDescription = value;
					this.SendPropertyChanged("TerritoryDescription");
				}
			}
		}
		
		[DataMember(Order=3)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RegionID", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int RegionID
		{
			get
			{
				return this._RegionID;
			}
			set
			{
				if ((this._RegionID != value))
				{
					// Once a Region is present, a new key would disagree with it, so the key has
					// to be changed through the Region property instead.
					if (this._Region.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._RegionID = value;
					this.SendPropertyChanged("RegionID");
				}
			}
		}
		
		[DataMember(Order=4)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary timestamp
		{
			get
			{
				return this._timestamp;
			}
			set
			{
				if ((this._timestamp != value))
				{
					this.SendPropertyChanging();
					this._timestamp = value;
					this.SendPropertyChanged("timestamp");
				}
			}
		}

		/// <summary>
		/// With EmitDefaultValue off, a null Region is left out of the serialized output.
		/// </summary>
		[DataMember(Order=5, EmitDefaultValue=false)]
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Region_Territory", Storage="_Region", ThisKey="RegionID", OtherKey="RegionID", IsForeignKey=true)]
		public Region Region
		{
			get
			{
				// While serializing, a Region that was never loaded reads as null, so it is
				// omitted rather than read through the reference. For example, a Territory whose
				// Region was never touched serializes only its first four members.
				if ((this.serializing && (this._Region.HasLoadedOrAssignedValue == false)))
				{
					return null;
				}
				return this._Region.Entity;
			}
			set
			{
				if ((this._Region.Entity != value))
				{
					this.SendPropertyChanging();
					this._Region.Entity = value;
					// Assigning null leaves the old key in place. Assigning a Region whose
					// RegionID is 3 sets the key field to 3 directly, so only the single "Region"
					// changed event is raised, with none for RegionID.
					if ((value != null))
					{
						this._RegionID = value.RegionID;
					}
					this.SendPropertyChanged("Region");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
	}
	#endregion
}
#pragma warning restore 1591
