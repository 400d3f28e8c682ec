using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using Example;
using Fenlalio.CommonLibrary.AOP;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.MvcLib.StaticContent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlneDex.ReferenceData.Mvc.Client.Tests
{
    /// <summary>
    /// Points the settings at the repository's data/, fills the stand-in services with the
    /// example's sample data, and gives each test a French-speaking user of the CPV norm.
    /// </summary>
    public abstract class RefDataTest
    {
        [ModuleInitializer]
        internal static void LoadSampleData()
        {
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
            ConfigurationManager.AppSettings["CacheFolder"] = Path.Combine(root, "data", "Cache") + Path.DirectorySeparatorChar;
            ConfigurationManager.AppSettings["FunctionalDomainFolder"] = Path.Combine(root, "data");
            SampleData.Load();
            ServiceLocator.Register<IStaticContentHelper>(new FlagFolder());
        }

        protected RefDataTest()
        {
            UserContext.CurrentUserContext = new UserContext { CurrentLanguage = "fr-BE", MainCategorizationSystemCode = "CPV" };
        }

        /// <summary>Serves flags of two-letter codes only, like a site with no other files.</summary>
        private class FlagFolder : IStaticContentHelper
        {
            public string GetFileUrl(string relativePath)
            {
                if (Path.GetFileNameWithoutExtension(relativePath.Replace('\\', '/')).Length != 2)
                {
                    throw new ArgumentException("No such file", nameof(relativePath));
                }
                return "/static/" + relativePath.Replace('\\', '/');
            }
        }
    }
}
