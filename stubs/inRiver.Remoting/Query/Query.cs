/*
 * Stand-in for the PMC remote API (see README.md): a search on field values, its criteria joined
 * by Or.
 */
using System.Collections.Generic;

namespace inRiver.Remoting.Query
{
    public class Query
    {
        public List<Criteria> Criteria { get; set; } = new List<Criteria>();

        public Join Join { get; set; }
    }

    public class Criteria
    {
        public string FieldTypeId { get; set; }

        public Operator Operator { get; set; }

        public object Value { get; set; }
    }

    public enum Operator
    {
        Equal
    }

    public enum Join
    {
        Or
    }
}
