/*
 * Root class, with only a public parameterless constructor, that the model types here derive from.
 */
namespace SybeFen.Models
{
    public class Base
    {
        public Base() { }
    }
}
