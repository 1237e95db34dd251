/*
 * A vertex that holds a value and the vertices at the other end of its edges; the sets compare
 * vertices by reference.
 */
using System.Collections.Generic;

namespace Norvatia.DI.Implementation.Graph
{
    public class GraphVertex<T>
    {
        public T Value { get; }
        public HashSet<GraphVertex<T>> OutgoingEdges { get; } = new();
        public HashSet<GraphVertex<T>> IncomingEdges { get; } = new();

        public GraphVertex(T value)
        {
            Value = value;
        }
    }
}
