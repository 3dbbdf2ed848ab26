/*
 * Provides an IContext with a dynamic Body and a cancellation token, and lists its public
 * properties for logging.
 */
using Application.Interfaces;
using System.Dynamic;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Common.Models
{
    public class TContext:IContext
    {
        #region Override

        public override string ToString()
        {
            // CToken is a field, not a property, so GetProperties leaves it out and only Body is
            // printed.
            PropertyInfo[] propertyInfo = GetType().GetProperties();
            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo property in propertyInfo)
            {
                object value = property.GetValue(this) ?? "(null)";
                sb.AppendLine($"{property.Name}: {value}");
            }
            return sb.ToString();
        }

        #endregion Override
        #region Propertise
        public dynamic Body { get; set; } = new ExpandoObject();
        public CancellationToken CToken = (new CancellationTokenSource()).Token;
        #endregion
    }
}
