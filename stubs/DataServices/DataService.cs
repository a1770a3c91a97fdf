/*
 * Stand-in for the WCF Data Services runtime, which cannot be had here (Mono's System.Data.Services
 * throws NotImplementedException and no package serves it). Only what the callers use: a service
 * class DataService<T> over an Entity Framework ObjectContext T, its configuration of entity-set
 * rights, and a host. Entities go as plain XML of their scalar properties: GET of a set, of one
 * entity by key and of a navigation property, POST of a new entity into a set (AddTo<Set> and
 * SaveChanges); a set that is not configured, or a key or property that does not exist, is 404. A
 * request that the set's rights do not grant is 403; other verbs that they grant are not served (501).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace System.Data.Services
{
    [Flags]
    public enum EntitySetRights
    {
        None = 0,
        AllRead = 3,
        WriteAppend = 4,
        All = 63
    }

    public interface IDataServiceConfiguration
    {
        void SetEntitySetAccessRule(string name, EntitySetRights rights);
    }

    class DataServiceConfiguration : IDataServiceConfiguration
    {
        public Dictionary<string, EntitySetRights> Rights = new Dictionary<string, EntitySetRights>();

        public void SetEntitySetAccessRule(string name, EntitySetRights rights)
        {
            Rights[name] = rights;
        }
    }

    interface IDataService
    {
        void ProcessRequest(HttpListenerContext http, string path, DataServiceConfiguration configuration);
    }

    public class DataService<T> : IDataService
    {
        void IDataService.ProcessRequest(HttpListenerContext http, string path, DataServiceConfiguration configuration)
        {
            // The pattern accepts only Set, Set(key) and Set(key)/Property with word-character
            // keys. Paths that WCF Data Services serves, such as the service root, $metadata,
            // quoted string keys like ('ALFKI') or deeper navigation, give 404 here, and query
            // options such as $filter and $top are ignored.
            Match request = Regex.Match(path, @"^(\w+)(?:\((\w+)\))?(?:/(\w+))?$");
            EntitySetRights rights;
            if (!request.Success || !configuration.Rights.TryGetValue(request.Groups[1].Value, out rights) || rights == EntitySetRights.None)
            {
                Respond(http, HttpStatusCode.NotFound, null);
                return;
            }
            string verb = http.Request.HttpMethod;
            EntitySetRights needed = verb == "GET" ? EntitySetRights.AllRead : verb == "POST" ? EntitySetRights.WriteAppend
                : EntitySetRights.All & ~(EntitySetRights.AllRead | EntitySetRights.WriteAppend);
            // A GET needs either read bit of the set, whether it asks for one entity or for the
            // whole set. WCF Data Services requires ReadSingle for a keyed request and
            // ReadMultiple for a set.
            if ((rights & needed) == 0 || (verb != "GET" && verb != "POST"))
            {
                Respond(http, (rights & needed) == 0 ? HttpStatusCode.Forbidden : HttpStatusCode.NotImplemented, null);
                return;
            }
            using (ObjectContext context = (ObjectContext)(object)Activator.CreateInstance<T>())
            {
                context.MetadataWorkspace.LoadFromAssembly(typeof(T).Assembly);
                string setName = request.Groups[1].Value;
                EntitySet set = context.MetadataWorkspace.GetEntityContainer(context.DefaultContainerName, DataSpace.CSpace).GetEntitySetByName(setName, false);
                if (http.Request.HttpMethod == "POST" && !request.Groups[2].Success)
                {
                    MethodInfo addTo = typeof(T).GetMethod("AddTo" + setName);
                    object entity = Activator.CreateInstance(addTo.GetParameters()[0].ParameterType);
                    foreach (XElement value in XElement.Load(http.Request.InputStream).Elements())
                    {
                        PropertyInfo property = entity.GetType().GetProperty(value.Name.LocalName);
                        property.SetValue(entity, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value.Value), null);
                    }
                    addTo.Invoke(context, new[] { entity });
                    context.SaveChanges();
                    Respond(http, HttpStatusCode.Created, ToXml(set.ElementType, entity));
                    return;
                }
                if (!request.Groups[2].Success)
                {
                    Respond(http, HttpStatusCode.OK, ToXml(set.ElementType, setName, (IEnumerable)typeof(T).GetProperty(setName).GetValue(context, null)));
                    return;
                }
                EdmMember keyMember = set.ElementType.KeyMembers[0];
                Type keyType = typeof(T).GetProperty(setName).PropertyType.GetGenericArguments()[0].GetProperty(keyMember.Name).PropertyType;
                object found;
                if (!context.TryGetObjectByKey(new EntityKey(context.DefaultContainerName + "." + setName, keyMember.Name,
                    Convert.ChangeType(request.Groups[2].Value, keyType, CultureInfo.InvariantCulture)), out found))
                {
                    Respond(http, HttpStatusCode.NotFound, null);
                    return;
                }
                if (!request.Groups[3].Success)
                {
                    Respond(http, HttpStatusCode.OK, ToXml(set.ElementType, found));
                    return;
                }
                NavigationProperty navigation;
                if (!set.ElementType.NavigationProperties.TryGetValue(request.Groups[3].Value, false, out navigation))
                {
                    Respond(http, HttpStatusCode.NotFound, null);
                    return;
                }
                ((IEntityWithRelationships)found).RelationshipManager.GetRelatedEnd(navigation.RelationshipType.FullName, navigation.ToEndMember.Name).Load();
                EntityType target = (EntityType)((RefType)navigation.ToEndMember.TypeUsage.EdmType).ElementType;
                object related = found.GetType().GetProperty(navigation.Name).GetValue(found, null);
                if (related is IEnumerable)
                {
                    Respond(http, HttpStatusCode.OK, ToXml(target, navigation.Name, (IEnumerable)related));
                }
                else
                {
                    Respond(http, related == null ? HttpStatusCode.NotFound : HttpStatusCode.OK, related == null ? null : ToXml(target, related));
                }
            }
        }

        static XElement ToXml(EntityType type, object entity)
        {
            XElement element = new XElement(type.Name);
            foreach (EdmProperty property in type.Properties)
            {
                object value = entity.GetType().GetProperty(property.Name).GetValue(entity, null);
                element.Add(new XElement(property.Name, value is DateTime ? XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.Unspecified) : value));
            }
            return element;
        }

        static XElement ToXml(EntityType type, string name, IEnumerable entities)
        {
            XElement element = new XElement(name);
            foreach (object entity in entities)
            {
                element.Add(ToXml(type, entity));
            }
            return element;
        }

        static void Respond(HttpListenerContext http, HttpStatusCode status, XElement body)
        {
            http.Response.StatusCode = (int)status;
            http.Response.ContentType = "application/xml";
            if (body != null)
            {
                body.Save(http.Response.OutputStream);
            }
            http.Response.Close();
        }
    }

    // Serves a DataService<T> at its base address. The service's InitializeService runs once.
    public class DataServiceHost
    {
        Type serviceType;
        Uri baseAddress;
        /// <summary>
        /// Requests are served by a plain HttpListener here, whereas the real DataServiceHost is a
        /// WCF WebServiceHost.
        /// </summary>
        HttpListener listener = new HttpListener();
        DataServiceConfiguration configuration = new DataServiceConfiguration();

        public DataServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            this.serviceType = serviceType;
            this.baseAddress = baseAddresses[0];
            serviceType.GetMethod("InitializeService", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { configuration });
            listener.Prefixes.Add(baseAddress.ToString().TrimEnd('/') + "/");
        }

        public void Open()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Close()
        {
            listener.Close();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext http;
                try
                {
                    http = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                try
                {
                    string path = Uri.UnescapeDataString(http.Request.Url.AbsolutePath.Substring(baseAddress.AbsolutePath.TrimEnd('/').Length)).Trim('/');
                    ((IDataService)Activator.CreateInstance(serviceType)).ProcessRequest(http, path, configuration);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    // A failing request gets a bare 500 with no body here, whereas WCF Data
                    // Services writes an error payload.
                    http.Response.StatusCode = 500;
                    http.Response.Close();
                }
            }
        }
    }
}
