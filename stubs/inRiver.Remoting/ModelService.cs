/*
 * Stand-in for the PMC remote API (see README.md): the model service of the in-memory server, with
 * the model's types and the values of its lists (CVLs), which it keeps as copies.
 */
using System;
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
                if (GetCVL(value.CVLId) == null)
                {
                    throw new ArgumentException($"CVL '{value.CVLId}' is not in the model");
                }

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
                var index = _store.CvlValues.FindIndex(stored => stored.Id == value.Id);
                if (index < 0)
                {
                    throw new ArgumentException($"CVL value {value.Id} not found");
                }

                _store.CvlValues[index] = value.Clone();
                return value.Clone();
            }
        }
    }
}
