using System;
using System.Collections.Generic;
using UnityEngine.Scripting;

namespace Norvatia.DI.Implementation.Graph
{
    public class GraphUtility
    {
        private class VertexSearchData
        {
            public bool OnStack { get; set; }
            public int Index { get; set; }
            public int LowLink { get; set; }
        }

        /// <summary>
        /// Tarjan's algorithm to find cycles in a directed graph
        /// </summary>
        /// <param name="graph">Graph to find the first cycle in</param>
        /// <typeparam name="T">Type of the vertex</typeparam>
        /// <returns>
        /// Returns null if no cycle is found.
        /// Returns the path to the first cycle found. The last entry repeats the vertex that closes the cycle.
        /// </returns>
        public static List<T> FindCycle<T>(DirectedGraph<T> graph)
        {
            if (graph.VerticesByValue.Count == 0)
            {
                return null;
            }

            int index = 0;
            Dictionary<GraphVertex<T>, VertexSearchData> searchData = new();

            foreach (GraphVertex<T> vertex in graph.VerticesByValue.Values)
            {
                // Each unvisited vertex starts a new depth-first search, so disconnected parts are
                // covered too.
                if (!searchData.ContainsKey(vertex) && FindCycleRecursive(vertex, out List<T> cycle))
                {
                    // The path is built from the closing vertex back toward the root, so reversing
                    // puts it in traversal order.
                    cycle.Reverse();
                    return cycle;
                }
            }

            return null;

            bool FindCycleRecursive(GraphVertex<T> vertex, out List<T> cycle)
            {
                VertexSearchData data = new()
                {
                    Index = index,
                    LowLink = int.MaxValue,
                    OnStack = true
                };
                searchData.Add(vertex, data);
                index++;

                bool cycleFound = false;
                cycle = null;
                foreach (GraphVertex<T> outgoingVertex in vertex.OutgoingEdges)
                {
                    if (!searchData.ContainsKey(outgoingVertex))
                    {
                        cycleFound = FindCycleRecursive(outgoingVertex, out cycle);
                    }

                    VertexSearchData outgoingData = searchData[outgoingVertex];
                    data.LowLink = Math.Min(data.LowLink, outgoingData.LowLink);
                    data.LowLink = Math.Min(data.LowLink, outgoingData.Index);

                    // Reaching a vertex still on the current DFS path means a back edge, which
                    // closes a cycle.
                    if (outgoingData.OnStack)
                    {
                        cycleFound = true;
                    }

                    if (cycleFound)
                    {
                        // Do not overwrite the already found cycle
                        if (cycle == null)
                        {
                            cycle = new List<T> { outgoingVertex.Value };
                        }

                        break;
                    }
                }

                // Cleared on the way out so later searches treat this vertex as finished, not as
                // part of the active path.
                data.OnStack = false;
                if (cycleFound)
                {
                    cycle.Add(vertex.Value);
                }

                return cycleFound;
            }
        }
    }
}
