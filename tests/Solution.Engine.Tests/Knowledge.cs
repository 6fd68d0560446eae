/*
 * Holds shared Turtle text for the engine tests: a knowledge store linking the no-Wi-Fi symptom to
 * the Wi-Fi-off problem and its fix action, a context, and a positive symptom reading. It also has
 * a helper that empties the symptoms folder. The assembly attribute turns off parallel test runs,
 * because these tests share folders on disk and the static AppCore.ApplicationService.
 */
using System.IO;
using Solution.ServiceCore.Helpers;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Solution.Engine.Tests
{
    internal static class Knowledge
    {
        /// <summary>
        /// Store version 3, which the problem's UpdatedInVersion also carries.
        /// </summary>
        public const string Store = @"@prefix sc: <http://sony.com/Terra/0.1/> .
sc:SolutionKnowledge sc:Version 3 .
sc:NoWifi a sc:Symptom .
sc:WifiOff a sc:Problem ;
    sc:Title ""Wi-Fi is off""@en ;
    sc:Symptom sc:NoWifi ;
    sc:UpdatedInVersion 3 ;
    sc:Solution sc:FixWifi .
sc:FixWifi a sc:Solution, sc:FixAction ;
    sc:Title ""Turn Wi-Fi on""@en ;
    sc:ActionUri ""FixWifi.ps1"" ;
    sc:UserFeedbackEnabled true ;
    sc:UserFeedbackDelay 0 .
";

        public const string Context = @"@prefix sc: <http://sony.com/Terra/0.1/> .
sc:VAIO a sc:Component ;
    sc:Language ""en"" ;
    sc:Region ""US"" .
";

        public const string Symptom = @"@prefix sc: <http://sony.com/Terra/0.1/> .
sc:NoWifi a sc:Symptom ;
    sc:Result true ;
    sc:TimeStamp ""2026-12-01T10:00:00"" .
";

        /// <summary>
        /// Deletes only files at the folder's top level; subfolders stay.
        /// </summary>
        public static void ClearSymptoms()
        {
            foreach (var file in Directory.GetFiles(ConfigHelper.SymptomsFolder))
                File.Delete(file);
        }
    }
}
