/*
 * Orders bindings by ascending BindOrder, treating the same reference as equal and null as lower
 * than any binding; the collection factory keeps the lower-ordered binding for a shared type.
 */
using System.Collections.Generic;
using Norvatia.DI.Implementation.Models;

namespace Norvatia.DI.Implementation.Services
{
    internal class BindingPriorityComparer : IComparer<Binding>
    {
        public int Compare(Binding x, Binding y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (y is null)
            {
                return 1;
            }

            if (x is null)
            {
                return -1;
            }

            return x.BindOrder.CompareTo(y.BindOrder);
        }
    }
}
