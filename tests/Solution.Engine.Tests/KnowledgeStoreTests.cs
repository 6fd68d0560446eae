/*
 * Exercises KnowledgeStoreFileHelper both ways. A package under the cab path that fails its
 * signature check yields empty content and removes the expanded temp file beside it. Content
 * written with WriteContent and read back through CryptFileHelper loads into an InferenceEngine,
 * which then knows the Wi-Fi-off problem.
 */
using System.IO;
using Solution.InferenceEngineCore.InferenceEngine;
using Solution.ServiceCore.Helpers;
using Xunit;

namespace Solution.Engine.Tests
{
    public class KnowledgeStoreTests
    {
        [Fact]
        public void UnsignedPackageGivesNoKnowledgeAndAnExpandedStoreLoadsBehindTheCheck()
        {
            // Text that starts like a cabinet header but carries no signature.
            File.WriteAllText(KnowledgeStoreFileHelper.FullCabFilePath("xx"), "MSCF unsigned package");
            // A temp file with valid store content is planted first, so ReadContent can be seen
            // deleting it when the package fails.
            CryptFileHelper.WriteFile(KnowledgeStoreFileHelper.FullTempFilePath("xx"), Knowledge.Store);

            Assert.Equal(string.Empty, KnowledgeStoreFileHelper.ReadContent("xx"));
            Assert.False(File.Exists(KnowledgeStoreFileHelper.FullTempFilePath("xx")));
            File.Delete(KnowledgeStoreFileHelper.FullCabFilePath("xx"));

            KnowledgeStoreFileHelper.WriteContent("xx", Knowledge.Store);
            var engine = new InferenceEngine();
            // Reads the stored file directly, so no package check is involved.
            engine.InitializeWithContextTtl(CryptFileHelper.ReadFile(KnowledgeStoreFileHelper.FullFilePath("xx")), Knowledge.Context);
            File.Delete(KnowledgeStoreFileHelper.FullFilePath("xx"));

            Assert.Contains(engine.AllProblems, p => p.Id == "sc:WifiOff");
        }
    }
}
