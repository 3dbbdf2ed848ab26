/*
 * Response subtype whose only addition is a constructor calling base.
 */
using Newtonsoft.Json.Linq;

namespace Common.Models
{
    public class TResponse : Response
    {
        public TResponse() : base() { }
    }
}
