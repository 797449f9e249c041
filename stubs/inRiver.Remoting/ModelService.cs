/*
 * Stand-in for the PMC remote API (see README.md): the model service of the in-memory server, with
 * the model's types and the values of its lists (CVLs), which it keeps as copies.
 */
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting.Objects;

namespace inRiver.Remoting
{
    public class ModelService
    {
        private readonly Store _store;

        internal ModelService(Store store)
        {
            _store = store;
        }

        public List<EntityType> GetAllEntityTypes()
        {
            return _store.EntityTypes.ToList();
        }

        public List<LinkType> GetAllLinkTypes()
        {
            return _store.LinkTypes.ToList();
        }

        /// <summary>
        /// Null when the model has no list with that id.
        /// </summary>
        public CVL GetCVL(string id)
        {
            return _store.Cvls.FirstOrDefault(cvl => cvl.Id == id);
        }

        public List<CVLValue> GetCVLValuesForCVL(string cvlId, bool loadAllData)
        {
            lock (_store)
            {
                return _store.CvlValues.Where(value => value.CVLId == cvlId).Select(value => value.Clone()).ToList();
            }
        }

        public CVLValue AddCVLValue(CVLValue value)
        {
            lock (_store)
            {
                var stored = value.Clone();
                stored.Id = _store.CvlValues.Count + 1;
                _store.CvlValues.Add(stored);
                return stored.Clone();
            }
        }

        public CVLValue UpdateCVLValue(CVLValue value)
        {
            lock (_store)
            {
                _store.CvlValues[_store.CvlValues.FindIndex(stored => stored.Id == value.Id)] = value.Clone();
                return value.Clone();
            }
        }
    }
}
