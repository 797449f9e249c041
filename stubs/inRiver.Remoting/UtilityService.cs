/*
 * Stand-in for the PMC remote API (see README.md): the utility service of the in-memory server,
 * with the model's languages and the uploaded files.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace inRiver.Remoting
{
    public class UtilityService
    {
        private readonly Store _store;

        internal UtilityService(Store store)
        {
            _store = store;
        }

        public List<CultureInfo> GetAllLanguages()
        {
            return _store.Languages.ToList();
        }

        /// <summary>
        /// Keeps the file and returns its new id.
        /// </summary>
        public int AddFile(string fileName, byte[] data)
        {
            lock (_store)
            {
                var id = _store.NextId();
                _store.Files[id] = data;
                return id;
            }
        }

        public void DeleteFile(int id)
        {
            lock (_store)
            {
                _store.Files.Remove(id);
            }
        }

        /// <summary>
        /// Null when no file has that id.
        /// </summary>
        public byte[] GetFile(int id)
        {
            lock (_store)
            {
                return _store.Files.TryGetValue(id, out var data) ? data : null;
            }
        }
    }
}
