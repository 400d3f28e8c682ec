// Stand-in for the framework's service locator, static-content helper, culture helper and
// reference-data values service base (Fenlalio.CommonLibrary.AOP, .MvcLib.StaticContent,
// .MvcLib.Helpers, .Services).
using System;
using System.Collections.Concurrent;

namespace Fenlalio.CommonLibrary.AOP
{
    /// <summary>Hands out the services that the host program registers.</summary>
    public static class ServiceLocator
    {
        private static readonly ConcurrentDictionary<Type, object> services = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T service) => services[typeof(T)] = service;

        public static T GetService<T>() => (T)services[typeof(T)];
    }
}

namespace Fenlalio.CommonLibrary.MvcLib.StaticContent
{
    /// <summary>Gives the URL of a static file; the host program implements and registers it.</summary>
    public interface IStaticContentHelper
    {
        string GetFileUrl(string relativePath);
    }
}

namespace Fenlalio.CommonLibrary.MvcLib.Helpers
{
    public static class CultureHelper
    {
        public const string DefaultLanguageCode = "en";
    }
}

namespace Fenlalio.CommonLibrary.Services
{
    public abstract class ReferenceDataValuesServiceBase
    {
        public string GetCurrencyHtmlCode(string currencyCode, string cultureCode) => GetCurrencyHtmlCodeInternal(currencyCode, cultureCode);

        protected abstract string GetCurrencyHtmlCodeInternal(string currencyCode, string cultureCode);
    }
}
