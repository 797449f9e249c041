/*
 * Stand-in for the PMC remote API (see README.md): a link of a link type from a source entity to a
 * target entity, with an optional link entity. A link read from the server carries the ids and
 * types of those entities.
 */
namespace inRiver.Remoting.Objects
{
    public class Link
    {
        public int Id { get; set; }

        public LinkType LinkType { get; set; }

        public Entity Source { get; set; }

        public Entity Target { get; set; }

        public Entity LinkEntity { get; set; }
    }
}
