/*
 * Keeps items in insertion order and serves a filtered, sorted view of them that is rebuilt
 * lazily. Add, Clear, SetFilter and SetSort only mark the view dirty; the next View read filters,
 * then sorts, caches the result and returns that same list until another of those calls.
 */
namespace PlagueIncAccess.Menu
{
    using System;
    using System.Collections.Generic;

    public sealed class AccessibleListOfItems
    {
        public string Name { get; }

        private Predicate<AccessibleItem> _filter;
        private Comparison<AccessibleItem> _sort;

        private readonly List<AccessibleItem> _items = new();
        private List<AccessibleItem> _viewCache;
        private bool _viewDirty = true;

        public AccessibleListOfItems(string name)
        {
            Name = name;
        }

        public void Add(AccessibleItem item)
        {
            _items.Add(item);
            _viewDirty = true;
        }

        public void Clear()
        {
            _items.Clear();
            _viewDirty = true;
        }

        public void SetFilter(Predicate<AccessibleItem> filter)
        {
            _filter = filter;
            _viewDirty = true;
        }

        public void SetSort(Comparison<AccessibleItem> sort)
        {
            _sort = sort;
            _viewDirty = true;
        }

        public IReadOnlyList<AccessibleItem> View
        {
            get
            {
                // Changes inside an item do not mark the view dirty, so the filter and sort are
                // not re-run for them until one of the mutating calls happens.
                if (!_viewDirty && _viewCache != null) return _viewCache;

                _viewCache = new List<AccessibleItem>(_items.Count);
                foreach (var item in _items)
                {
                    if (_filter == null || _filter(item)) _viewCache.Add(item);
                }
                if (_sort != null) _viewCache.Sort(_sort);

                _viewDirty = false;
                return _viewCache;
            }
        }
    }
}
