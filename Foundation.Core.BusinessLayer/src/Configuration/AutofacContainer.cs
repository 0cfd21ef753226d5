using Autofac;

namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// Holds the app-wide Autofac container; null until the start sequence builds it.
    /// </summary>
    public static class AutofacContainer
    {
        public static IContainer IoCContainer { get; set; }
    }
}
