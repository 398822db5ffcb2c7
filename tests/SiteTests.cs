/*
 * Smoke tests check that the home page renders, that AddNeewBostPackages answers an empty 200, and
 * that an operator action refuses callers who are not operators.
 */
using System.Net;
using Xunit;

namespace SoldeNor.Tests
{
    public class SiteTests
    {
        [Fact]
        public async Task HomePageServesTheView()
        {
            var (code, body) = await Site.Send(HttpMethod.Get, "");
            Assert.Equal(HttpStatusCode.OK, code);
            Assert.Contains("<h1>SoldeNor</h1>", body);
        }

        [Fact]
        public async Task AddNeewBostPackagesAnswersAnEmpty200()
        {
            // No role is passed, so no user headers are sent, and the body is empty.
            var (code, body) = await Site.Send(HttpMethod.Post, "api/Genaric/AddNeewBostPackages", content: new StringContent(""));
            Assert.Equal(HttpStatusCode.OK, code);
            Assert.Equal("", body);
        }

        [Fact]
        public async Task OperatorActionRefusesAnonymousAndTravellers()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Send(HttpMethod.Get, "api/Operator/GetOperatorPackages")).Code);
            // A Traveller role also gets 401, the same as an anonymous caller, rather than 403.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Send(HttpMethod.Get, "api/Operator/GetOperatorPackages", 5, "Traveller")).Code);
        }
    }
}
