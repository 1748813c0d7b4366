/*
 * Covers the cache folders, the statistics files and two behaviors of SoftwareViewModel: touching
 * a tool with open variants, and an error message that follows the language. ChangeLanguage
 * switches both the resource culture and the thread culture, so the error message getter and the
 * LocaleChanged listeners see the same language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Manager.Core.Helpers;
using Manager.Core.Models;
using Manager.Core.Resources;
using Manager.Core.ViewModels;
using Norbezo.Localization;
using Norbezo.Models;
using Norbezo.Statistics;
using Norbezo.Utils;
using Xunit;

namespace Manager.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Sets the language as ManagerViewModel.CurrentLanguage does
        /// </summary>
        private static void ChangeLanguage(ELanguage language)
        {
            // The lower-cased enum names are the culture names, e.g. FR gives "fr".
            LocalizableStrings.Culture = new CultureInfo(language.ToString().ToLower());
            ResourceManagerService.ChangeLocale(language.ToString().ToLower());
        }

        private static SoftwareViewModel ToolWithVariants()
        {
            return new SoftwareViewModel(new SoftwareDataModel
            {
                Name = "Tool",
                Declinations = new List<SoftwareDataModel> { new SoftwareDataModel { Name = "Pro", DisplayName = "Tool Pro" } },
            });
        }

        [Fact]
        public void TheCacheIsKeptUntilANewOneReplacesIt()
        {
            var directory = Path.Combine(Path.GetTempPath(), "manager-tests", Guid.NewGuid().ToString("N"));
            CacheManager.Initialize(directory);
            var first = CacheManager.CurrentCache;
            File.WriteAllText(Path.Combine(first, "descr.txt"), "");

            // The second Initialize finds this Cache_ folder, the only one, and takes it instead
            // of starting a new cache.
            CacheManager.Initialize(directory);
            Assert.Equal(first, CacheManager.CurrentCache);

            CacheManager.SetNewCache();
            Assert.NotEqual(first, CacheManager.CurrentCache);
            Assert.True(Directory.Exists(CacheManager.CurrentCache));
            // SetNewCache deleted the first cache, since nothing holds its file open.
            Assert.False(Directory.Exists(first));
            Directory.Delete(directory, true);
        }

        [Fact]
        public void StatisticsAreWrittenWhereTheyAreUploadedFrom()
        {
            // The folder as StatisticsManager names it
            var localPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Bellabex\\Statistics\\";
            // A null folder sends the file to the same CommonApplicationData\Bellabex\Statistics
            // folder built above.
            StatisticHelper.Initialize("Manager@001122334455", "machine:001122334455", null);

            StatisticHelper.WriteStatistic(StatisticsName.ManagerStarted, "ManagerViewModel");

            // Other statistics may sit in the folder, so the file is picked by Name and App;
            // Single fails if two files match.
            var statistic = Directory.GetFiles(localPath).Select(XElement.Load)
                .Single(x => (string)x.Attribute("Name") == StatisticsName.ManagerStarted && (string)x.Attribute("App") == "Manager@001122334455");
            Assert.Equal("ManagerViewModel", (string)statistic.Attribute("Value"));
            // Every file in the folder is deleted, not only the one written here.
            foreach (var file in Directory.GetFiles(localPath))
                File.Delete(file);
        }

        [Fact]
        public void TouchingAToolWhoseVariantsAreOpenClosesThemAndClearsTheError()
        {
            // Opening them resolves each variant's state through ManagerViewModel, which Mono
            // cannot build
            var tool = ToolWithVariants();
            Assert.Same(tool, tool.Declinations.Single().Parent);
            Assert.Equal("Tool Pro", tool.Declinations.Single().DisplayName);
            tool.Status = EStatus.Multi;
            tool.HasDeclinations = true;
            tool.ErrorMessage = "Error_Exception";

            // The assertions expect touching to close the variants and clear the error.
            tool.TouchCommand.Execute(null);

            Assert.False(tool.HasDeclinations);
            Assert.Null(tool.ErrorMessage);
        }

        [Fact]
        public void TheErrorFollowsTheLanguageUntilCleared()
        {
            ChangeLanguage(ELanguage.FR);
            var tool = ToolWithVariants();
            // The message is set as a resource key and read back as text in the current language.
            tool.ErrorMessage = "Error_Connexion";
            Assert.Equal("Erreur de connexion", tool.ErrorMessage);

            ChangeLanguage(ELanguage.EN);
            // No new set is needed: the stored key is translated again after the language changes.
            Assert.Equal("Connection error", tool.ErrorMessage);

            tool.ErrorMessage = null;
            ChangeLanguage(ELanguage.FR);
            // Once cleared, the key stays null and nothing is translated.
            Assert.Null(tool.ErrorMessage);
        }
    }
}
