using System;
using System.Collections.Generic;
using Solution.InferenceEngineCore.InferenceEngine;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Xunit;

namespace Solution.Engine.Tests
{
    public class UserContextTests
    {
        [Fact]
        public void ScheduleAlertAndDismissalAreReadBackFromThePersistedContext()
        {
            var engine = new InferenceEngine();
            engine.InitializeWithContextTtl(Knowledge.Store, Knowledge.Context);
            var runOn = new DateTime(2026, 12, 20, 8, 30, 0);

            engine.AssertSchedule(new List<ScheduleKnowledge> { new ScheduleKnowledge { Id = "sc:DiagWifi", RunOn = runOn } });
            engine.AlertedProblemIds = new List<string> { "sc:WifiOff" };
            engine.UpdateInferences(KnowledgeDismissalHelper.GetCreateDismissalEntry("sc:WifiOff"));

            var reread = new InferenceEngine();
            reread.InitializeWithContextTtl(Knowledge.Store, UserContextFileHelper.ReadContext());
            var schedule = Assert.Single(reread.GetPersistedSchedule());
            Assert.Equal("sc:DiagWifi", schedule.Id);
            Assert.Equal(runOn, schedule.RunOn);
            Assert.Equal(new List<string> { "sc:WifiOff" }, reread.AlertedProblemIds);
            Assert.Contains("sc:WifiOff", reread.GetDismissedProblemIdsFromUserContext());

            reread.RetractSchedule(new List<string> { "sc:DiagWifi" });
            Assert.Empty(reread.GetPersistedSchedule());
        }
    }
}
