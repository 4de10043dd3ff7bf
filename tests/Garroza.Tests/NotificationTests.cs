/*
 * Checks the path from the stub server's notification hub to the NotificationService handler. The
 * test signs in for a token and starts listening, then posts a command and a regular notification
 * over HTTP with that token. Received notifications land in a BlockingCollection, so the test can
 * wait for one with a timeout. The connection is closed in a finally block whatever the outcome.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Xunit;

namespace Garroza.Tests
{
    [Collection("StubServer")]
    public class NotificationTests
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly StubServerFixture _server;

        public NotificationTests(StubServerFixture server)
        {
            _server = server;
            // xUnit builds a new instance for each test, so each test starts from a reset stub
            // server.
            _server.Reset();
        }

        [Fact]
        public async Task A_notification_pushed_by_the_hub_reaches_the_handler_and_a_command_does_not()
        {
            var token = (await WebService.GetToken("user@example.com", "Passw0rd!", _server.IdentityPath)).Item2.AccessToken;
            var received = new BlockingCollection<RallezaRegularNotificationApiModel>();
            // The handler only adds to the collection; TryTake below then blocks until an item
            // arrives or its wait ends.
            var service = new NotificationService(received.Add);

            await service.RefreshConnectionAndStartListening(new WebService(token, _server.ApiPath), true);
            try
            {
                RallezaRegularNotificationApiModel notification = null;
                // The server may register the socket a moment after the handshake, so push again
                // until one arrives.
                for (var attempt = 0; attempt < 5 && notification == null; attempt++)
                {
                    await Push(token, "{\"BaseType\":\"Command\",\"Name\":\"Refresh\",\"Content\":{\"Force\":true}}");
                    await Push(token, "{\"BaseType\":\"Regular\",\"Title\":\"Timesheet approved\",\"TextRaw\":\"Week 12 was approved\"}");
                    // Each round waits up to 2 seconds, so five rounds give the hub about 10
                    // seconds in all.
                    received.TryTake(out notification, TimeSpan.FromSeconds(2));
                }

                Assert.NotNull(notification);
                Assert.Equal("Timesheet approved", notification.Title);
                Assert.Equal("Week 12 was approved", notification.TextRaw);
                Assert.False(string.IsNullOrEmpty(notification.Id));
                // Retries can deliver the regular notification more than once; what matters is
                // that nothing left in the collection is the Refresh command.
                Assert.All(received.ToArray(), x => Assert.Equal("Timesheet approved", x.Title));
            }
            finally
            {
                await service.CloseConnection();
            }
        }

        private async Task Push(string token, string json)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, _server.ApiPath + "notifications"))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                using (var response = await Http.SendAsync(request))
                {
                    // A rejected push throws here and fails the test, rather than leaving it
                    // waiting for a notification that never comes.
                    response.EnsureSuccessStatusCode();
                }
            }
        }
    }
}
