using System;
using System.Linq;
using AlveNix.Mellalio.Core.Agent;
using Xunit;

namespace AlveNix.Tests
{
    public class TaskManagerResponseTests
    {
        [Fact]
        public void FindsProcessesByIdWhateverTheOrderOfAdds()
        {
            var response = new TaskManagerResponse();
            foreach (var id in new[] { 40, 7, 123, 1 })
            {
                response.Add(new TaskManagerProcess(id));
            }

            Assert.Equal(123, response[123].ProcessID);
            Assert.Equal(7, response[7].ProcessID);
            Assert.Null(response[8]);

            // A process added after a lookup is still found: the add undoes the sort.
            response.Add(new TaskManagerProcess(5));
            Assert.Equal(5, response[5].ProcessID);
        }

        [Fact]
        public void GroupsNetworkReadingsByAdapterInFirstSeenOrder()
        {
            var response = new TaskManagerResponse();
            var now = DateTime.Now;
            response.Add("wlan0", new NetworkReading(now, 1));
            response.Add("eth0", new NetworkReading(now, 2));
            response.Add("wlan0", new NetworkReading(now, 3));

            Assert.Equal(new[] { "wlan0", "eth0" }, response.Network.Select(n => n.Key));
            Assert.Equal(new[] { 1f, 3f }, response.Network.First().Value.Select(r => r.Value));
        }
    }
}
