/*
 * Drives the site's API routes through the Site helpers against a shared database. It checks admin
 * paging and status filters, and that operators see only their own trips and packages. Other tests
 * write to the same tables, so the assertions look for the rows each test made, or use lower
 * bounds instead of exact totals.
 */
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace SoldeNor.Tests
{
    /// <summary>Admins page through requests and orders; operators list their trips and packages.</summary>
    public class AdminAndOperatorTests
    {
        /// <summary>A request of a new traveller whose offer by op is accepted; returns the request id.</summary>
        private static async Task<long> AcceptedRequest(long op)
        {
            long traveller = Site.NewUserId();
            long reqId = await Site.CreateRequest(traveller, false, op);
            var (_, offer) = await Site.SubmitOffer(op, reqId);
            // Accepting the offer turns the request and the offer Accepted and writes the order
            // that the order and trip tests look for.
            Assert.True((bool)(await Site.PostJson("api/CustomTrip/AcceptOffer", traveller, "Traveller", new { OfferId = offer }))["Status"]);
            return reqId;
        }

        [Fact]
        public async Task RequestsArePagedNewestFirstAndFilteredByStatus()
        {
            await Site.CreateRequest(Site.NewUserId(), true, null);
            await AcceptedRequest(Site.NewUserId());

            var first = (await Site.Get("api/CustomTrip/GetAllCustomTripRequests?pageNo=1&pageSize=1", 1, "Admin"))["Data"];
            var second = (await Site.Get("api/CustomTrip/GetAllCustomTripRequests?pageNo=2&pageSize=1", 2, "Super Admin"))["Data"];
            // The setup above guarantees at least two requests, but rows from other tests may add
            // more, hence >= instead of an exact count.
            Assert.True((long)first["TotalCount"] >= 2);
            Assert.NotEqual((long)first["Items"].Single()["Id"], (long)second["Items"].Single()["Id"]);
            Assert.True((DateTime)first["Items"][0]["CreatedDate"] >= (DateTime)second["Items"][0]["CreatedDate"]);

            // A pageNo of 0 and a pageSize of 500 are expected to come back as page 1 of size 10,
            // and the Accepted filter must still find the request accepted above.
            var clamped = (await Site.Get("api/CustomTrip/GetAllCustomTripRequests?pageNo=0&pageSize=500&status=Accepted", 1, "Admin"))["Data"];
            Assert.Equal((1, 10), ((int)clamped["PageNo"], (int)clamped["PageSize"]));
            Assert.NotEmpty(clamped["Items"]);
            Assert.All(clamped["Items"], r => Assert.Equal("Accepted", (string)r["Status"]));
        }

        [Fact]
        public async Task OrdersAreFilteredByStatusName()
        {
            long reqId = await AcceptedRequest(Site.NewUserId());

            async Task<JToken> Orders(string status) =>
                (await Site.Get($"api/CustomTrip/GetAllOrders?pageSize=100&orderStatus={status}", 1, "Admin"))["Data"];
            var confirmed = await Orders("Confirmed");
            Assert.Contains(reqId, confirmed["Items"].Select(o => (long)o["ReqId"]));
            Assert.All(confirmed["Items"], o => Assert.Equal("Confirmed", (string)o["StatusName"]));
            // An order just created by acceptance must not show up under Cancelled.
            Assert.DoesNotContain(reqId, (await Orders("Cancelled"))["Items"].Select(o => (long)o["ReqId"]));
        }

        [Fact]
        public async Task OperatorSeesOnlyItsOwnTripsWithThatStatus()
        {
            long op = Site.NewUserId();
            long reqId = await AcceptedRequest(op);

            async Task<IEnumerable<long>> Trips(long user, int statusId) =>
                (await Site.Get($"api/Operator/GetOperatorTripsWithStatus?statusId={statusId}", user, "Operator"))["Data"].Select(o => (long)o["ReqId"]);
            // For op, only its accepted request carries status 1. Status 2, and any newly made
            // operator, must both come back empty.
            Assert.Equal(new[] { reqId }, await Trips(op, 1));
            Assert.Empty(await Trips(op, 2));
            Assert.Empty(await Trips(Site.NewUserId(), 1));
        }

        [Fact]
        public async Task OperatorSeesOnlyItsOwnPackages()
        {
            long op = Site.NewUserId(), other = Site.NewUserId();
            // The packages are written straight to the database, using DB_CONNECTION when it is
            // set and a local default otherwise.
            using (var db = new NpgsqlConnection(Environment.GetEnvironmentVariable("DB_CONNECTION")
                ?? "Host=127.0.0.1;Database=soldenor;Username=soldenor;Password=soldenor"))
            {
                await db.OpenAsync();
                using var insert = new NpgsqlCommand("insert into Package (OperatorId, Title, Price) values (@op, 'Fjords', 900), (@op, 'Glaciers', 1200), (@other, 'Islands', 700)", db);
                insert.Parameters.AddWithValue("op", op);
                insert.Parameters.AddWithValue("other", other);
                await insert.ExecuteNonQueryAsync();
            }

            var packages = (await Site.Get("api/Operator/GetOperatorPackages", op, "Operator"))["Data"];
            // The service orders by Id, so op's two packages come back in insertion order, and the
            // other operator's Islands package is left out.
            Assert.Equal(new[] { ("Fjords", 900.0), ("Glaciers", 1200.0) }, packages.Select(p => ((string)p["Title"], (double)p["Price"])));
            Assert.All(packages, p => Assert.Equal(op, (long)p["OperatorId"]));
        }
    }
}
