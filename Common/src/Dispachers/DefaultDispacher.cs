using Common.Contracts;
using Application.Core;

namespace Common.Dispachers
{
    [Autofac]
    public class DefaultDispacher : IDefaultDispacher
    {
        /// <summary>
        /// Ignores data, including null, and always reports true.
        /// </summary>
        public bool Dispach(object data)
        {
            return true;
        }
    }
}
