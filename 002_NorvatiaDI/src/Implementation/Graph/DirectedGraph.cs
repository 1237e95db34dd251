/*
 * A directed graph keyed by vertex value, where each edge is stored on both of its ends so callers
 * can walk edges in either direction.
 */
using System.Collections.Generic;

namespace Norvatia.DI.Implementation.Graph
{
    public class DirectedGraph<T>
    {
        private readonly Dictionary<T, GraphVertex<T>> _vertices = new();
        public IReadOnlyDictionary<T, GraphVertex<T>> VerticesByValue => _vertices;

        public void AddVertex(T vertexValue)
        {
            // Adding a value that is already present replaces its vertex with a new one that has
            // no edges.
            _vertices[vertexValue] = new GraphVertex<T>(vertexValue);
        }

        public void AddEdge(T vertexValue1, T vertexValue2)
        {
            // An edge with an unknown endpoint is ignored, and a repeated edge changes nothing
            // because edge sets are hash sets.
            if (_vertices.TryGetValue(vertexValue1, out GraphVertex<T> vertex1)
                && _vertices.TryGetValue(vertexValue2, out GraphVertex<T> vertex2))
            {
                vertex1.OutgoingEdges.Add(vertex2);
                vertex2.IncomingEdges.Add(vertex1);
            }
        }
        
        public void Clear()
        {
            foreach (GraphVertex<T> vertex in _vertices.Values)
            {
                vertex.IncomingEdges.Clear();
                vertex.OutgoingEdges.Clear();
            }
            _vertices.Clear();
        }
    }
}
