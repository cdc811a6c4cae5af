/*
 * Wraps an AsyncObservableCollection of mappings for adding and enumerating, and looks a mapping
 * up by its source channel's reference handle; the lookup throws when nothing matches and returns
 * the first match when several do.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace ODIF
{
    class MappingCollection: IEnumerable
    {
        AsyncObservableCollection<Mapping> _mappings;
        public Mapping this[string key]
        {
            get
            {
                return _mappings.First(m => m.SourceChannel.referenceHandle == key);
            }

        }

        public MappingCollection() { _mappings = new AsyncObservableCollection<Mapping>(); }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return ((IEnumerable)_mappings).GetEnumerator();
        }

        public void Add(Mapping mapping)
        {
            _mappings.Add(mapping);
        }
    }
}
