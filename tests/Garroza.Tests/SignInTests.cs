using System;
using System.Threading;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Xunit;

namespace Garroza.Tests
{
    /// <summary>
    /// The calls LoginWindow makes between the token and the main window.
    /// </summary>
    [Collection("StubServer")]
    public class SignInTests
    {
        private readonly StubServerFixture _server;

        public SignInTests(StubServerFixture server)
        {
            _server = server;
            _server.Reset();
        }

        [Fact]
        public async Task After_the_token_the_server_date_sets_the_clock_and_a_timed_out_date_gives_null()
        {
            var token = await WebService.GetToken("user@example.com", "Passw0rd!", _server.IdentityPath);
            Assert.Equal(TokenResultCode.Success, token.Item1);
            var webService = new WebService(token.Item2.AccessToken, _server.ApiPath);

            // LoginComplete: App.Clock starts from this UTC date.
            var serverDate = await webService.GetServerDate();
            Assert.True(serverDate.HasValue);
            Assert.Equal(DateTimeKind.Utc, serverDate.Value.Kind);
            Assert.InRange(serverDate.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

            // PrepareLoginWindow cancels after 5 s and then uses the local clock: no exception.
            using (var cts = new CancellationTokenSource())
            {
                cts.Cancel();
                Assert.Null(await webService.GetServerDate(cts.Token));
            }
        }
    }
}
