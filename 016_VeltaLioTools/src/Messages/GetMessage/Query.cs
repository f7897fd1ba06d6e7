using System.Collections.Generic;

namespace VeltaLio.Tools.Messages.GetMessage
{
    /// <summary>
    /// The JSON carried in the QUERY parameter of a GET signal: the nodes asked for, under a
    /// reference id that the result repeats.
    /// </summary>
    public class Query
    {
        public string ReferenceId { get; set; }

        public List<QueryNode> Nodes { get; set; } = new List<QueryNode>();
    }

    public class QueryNode
    {
        public string Name { get; set; }

        /// <summary>
        /// A QueryType value.
        /// </summary>
        public int QueryType { get; set; }
    }

    public enum QueryType
    {
        GET
    }

    /// <summary>
    /// The JSON carried in the QUERY_RESULT parameter of the ACK to a GET.
    /// </summary>
    public class QueryResult
    {
        public string ReferenceId { get; set; }

        public List<QueryNodeResult> Nodes { get; set; } = new List<QueryNodeResult>();
    }

    public class QueryNodeResult
    {
        public string Name { get; set; }

        /// <summary>
        /// A DataFormat value; it tells how Data is written.
        /// </summary>
        public int DataFormat { get; set; }

        public string DataType { get; set; }

        /// <summary>
        /// An HTTP-style status; 200 when the node was found.
        /// </summary>
        public int StatusCode { get; set; }

        public string Data { get; set; }
    }

    public enum DataFormat
    {
        JSON = 1
    }
}
