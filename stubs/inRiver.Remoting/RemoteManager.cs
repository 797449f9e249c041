/*
 * Stand-in for the PMC remote API (see README.md): an in-memory PMC server. Each url names a JSON
 * model file (languages, entity types with their field types, link types, CVLs); the first
 * connection to a url loads it into a store that every later connection to that url in the process
 * shares, as clients share a server. Sign-in is not rebuilt: the credentials are taken as they are.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using inRiver.Remoting.Objects;
using Newtonsoft.Json;

namespace inRiver.Remoting
{
    public interface IinRiverManager
    {
        DataService DataService { get; }

        ModelService ModelService { get; }

        UtilityService UtilityService { get; }
    }

    public class RemoteManager : IinRiverManager
    {
        private static readonly Dictionary<string, Store> Stores = new Dictionary<string, Store>();

        private RemoteManager(Store store)
        {
            DataService = new DataService(store);
            ModelService = new ModelService(store);
            UtilityService = new UtilityService(store);
        }

        public DataService DataService { get; }

        public ModelService ModelService { get; }

        public UtilityService UtilityService { get; }

        /// <summary>
        /// The url is the path or file URI of the model file; a relative path is taken from the
        /// program's folder.
        /// </summary>
        public static IinRiverManager CreateInstance(string url, string username, string password, string environment)
        {
            var path = Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile
                ? uri.LocalPath
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, url);

            lock (Stores)
            {
                if (!Stores.TryGetValue(url, out var store))
                {
                    store = Stores[url] = new Store(JsonConvert.DeserializeObject<Model>(File.ReadAllText(path)));
                }

                return new RemoteManager(store);
            }
        }
    }

    internal class Model
    {
        public List<string> Languages { get; set; } = new List<string>();
        public List<EntityType> EntityTypes { get; set; } = new List<EntityType>();
        public List<LinkType> LinkTypes { get; set; } = new List<LinkType>();
        public List<CVL> Cvls { get; set; } = new List<CVL>();
    }

    /// <summary>
    /// What the server holds. Links are kept as ids; every service call locks the store.
    /// </summary>
    internal class Store
    {
        private int _lastId;

        public Store(Model model)
        {
            Languages = model.Languages.Select(CultureInfo.GetCultureInfo).ToList();
            EntityTypes = model.EntityTypes;
            LinkTypes = model.LinkTypes;
            Cvls = model.Cvls;
        }

        public List<CultureInfo> Languages { get; }
        public List<EntityType> EntityTypes { get; }
        public List<LinkType> LinkTypes { get; }
        public List<CVL> Cvls { get; }
        public Dictionary<int, Entity> Entities { get; } = new Dictionary<int, Entity>();
        public Dictionary<int, StoredLink> Links { get; } = new Dictionary<int, StoredLink>();
        public List<CVLValue> CvlValues { get; } = new List<CVLValue>();
        public Dictionary<int, byte[]> Files { get; } = new Dictionary<int, byte[]>();

        public int NextId()
        {
            return ++_lastId;
        }
    }

    internal class StoredLink
    {
        public int Id { get; set; }
        public string LinkTypeId { get; set; }
        public int SourceId { get; set; }
        public int TargetId { get; set; }
        public int? LinkEntityId { get; set; }
    }
}
