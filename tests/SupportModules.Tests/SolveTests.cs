/*
 * Hosts the Solve module and drives it through ISolve. It lists categories, fetches the two
 * Network troubleshooters, runs the first asynchronously and waits on a callback for its post-run
 * options. It then subscribes to the cross-module support message before LaunchSupport publishes
 * it.
 */
using System.Linq;
using System.Threading;
using SolveAPI;
using SolveAPI.Entities;
using WelbeLio.App;
using WelbeLio.PubSub;
using Xunit;

namespace SupportModules.Tests
{
    public class SolveTests
    {
        [Fact]
        public void Troubleshooters_are_listed_by_category_a_run_offers_its_post_run_topics_and_support_is_asked_for()
        {
            var host = new Host(typeof(SolveBL.Solve), VCHostProcess.VCShell);
            ISolve solve = host.GetInstanceOf<ISolve>();

            Assert.Contains("Network", solve.GetCategories().Select(c => c.Name));
            TroubleshooterEntity[] network = solve.GetEntitiesForCategory(new TroubleshooterCategory("Network"));
            Assert.Equal(2, network.Length);

            SolveEventArgs result = null;
            var done = new ManualResetEvent(false);
            // Clears the post list so the options read afterwards come only from this run.
            solve.ClearPostList();
            // The callback stores the event args and sets the event; the wait is capped at ten
            // seconds.
            solve.ExecuteTroubleshooterAsync(network[0], (s, e) => { result = e; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.Equal(new[] { "Network Adapter" }, result.PostRunOptions.Select(p => p.Name));

            ContactSonyXME asked = null;
            // Subscribed before LaunchSupport, since the assertion expects the message to arrive
            // during that call.
            CrossModuleCommunication<ContactSonyXME>.Subscribe(x => asked = x);
            solve.LaunchSupport();
            Assert.Equal("ContactAndSupport", asked.EventTarget);
        }
    }
}
