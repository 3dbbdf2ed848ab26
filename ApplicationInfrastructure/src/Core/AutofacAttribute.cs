namespace Application.Core
{
    /// <summary>
    /// Marks a class for ServiceProvider: it is registered as its interfaces, as one shared
    /// instance when singleInstance is true.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public class AutofacAttribute : System.Attribute
    {
        public AutofacAttribute(bool singleInstance = false)
        {
            SingleInstance = singleInstance;
        }

        public bool SingleInstance { get; }
    }
}
