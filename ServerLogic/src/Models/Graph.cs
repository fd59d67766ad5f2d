/*
 * Serializable pair of a graph configuration and string-keyed integer lists, kept in private data
 * members; the parameterless constructor leaves both null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [DataContract]
    public class Graph
    {
        [DataMember]
        private GraphConfiguration graphConfig;

        [DataMember]
        private Dictionary<string, List<int>> values;

        public Graph()
        {

        }
        public Graph(GraphConfiguration _graphConfig, Dictionary<string, List<int>> _values)
        {
            graphConfig = _graphConfig;
            values = _values;
        }
    }
}
