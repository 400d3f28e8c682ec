// Stand-in for the framework's sign-in and request context (Fenlalio.CommonLibrary.SOA, .MvcLib.STS,
// .Common): the caller sets UserContext.CurrentUserContext; nothing here signs anyone in.
using Fenlalio.CommonLibrary.MvcLib.Helpers;
using Fenlalio.CommonLibrary.MvcLib.STS;

namespace Fenlalio.CommonLibrary.SOA
{
    /// <summary>Whoever a service request is made for.</summary>
    public interface IRequestCaller
    {
    }
}

namespace Fenlalio.CommonLibrary.MvcLib.STS
{
    using Fenlalio.CommonLibrary.SOA;

    public class UserContext : IRequestCaller
    {
        public static UserContext CurrentUserContext { get; set; } = new UserContext();

        /// <summary>The user's culture, such as "fr-BE".</summary>
        public string CurrentLanguage { get; set; }

        public string MainCategorizationSystemCode { get; set; }

        public string GetLanguageCode() => CurrentLanguage;
    }
}

namespace Fenlalio.CommonLibrary.Common
{
    public static class Utils
    {
        public static UserContext GetCurrentUserContext() => UserContext.CurrentUserContext;

        public static UserContext GetDefaultUserContext() => new UserContext { CurrentLanguage = CultureHelper.DefaultLanguageCode };
    }
}
