using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

// Tests page through rows other tests insert, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoldeNor.Tests
{
    /// <summary>
    /// Calls the running site (SITE_URL, started by run.sh test) as a given user, through the
    /// sign-in stand-in's headers.
    /// </summary>
    public static class Site
    {
        private static readonly HttpClient Client = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8090/")
        };

        /// <summary>A user id that no other test uses.</summary>
        public static long NewUserId() => Random.Shared.NextInt64(1_000_000, 1_000_000_000_000);

        public static async Task<(HttpStatusCode Code, string Body)> Send(HttpMethod method, string path, long userId = 0, string role = null, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            if (role != null)
            {
                request.Headers.Add("X-User-Id", userId.ToString());
                request.Headers.Add("X-User-Role", role);
            }
            var response = await Client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        /// <summary>The reply envelope of an action that answers 200.</summary>
        public static async Task<JObject> Call(HttpMethod method, string path, long userId, string role, HttpContent content = null)
        {
            var (code, body) = await Send(method, path, userId, role, content);
            Assert.True(code == HttpStatusCode.OK, $"{path}: {code} {body}");
            return JObject.Parse(body);
        }

        public static Task<JObject> Get(string path, long userId, string role) => Call(HttpMethod.Get, path, userId, role);

        public static Task<JObject> PostJson(string path, long userId, string role, object body) =>
            Call(HttpMethod.Post, path, userId, role, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));

        /// <summary>A multipart form with the given fields and one small file per name.</summary>
        public static MultipartFormDataContent Form(IDictionary<string, string> fields, params string[] files)
        {
            var form = new MultipartFormDataContent();
            foreach (var field in fields)
                form.Add(new StringContent(field.Value), field.Key);
            foreach (var file in files)
                form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("content of " + file)), "file", file);
            return form;
        }

        /// <summary>Every field CreateCustomTripRequest requires, valid.</summary>
        public static Dictionary<string, string> TripFields(bool isBroadCast, long? operatorId) => new Dictionary<string, string>
        {
            ["Title"] = "Fjords in May", ["Name"] = "Ann", ["Email"] = "ann@example.com", ["Phone"] = "12345",
            ["FromCountry"] = "1", ["FromPlace"] = "2", ["ToCountry"] = "3", ["ToPlace"] = "4",
            ["NumberOfGuest"] = "2", ["Duration"] = "5",
            ["StartDate"] = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), ["EndDate"] = DateTime.Today.AddDays(35).ToString("yyyy-MM-dd"),
            ["MinBudget"] = "100", ["MaxBudget"] = "500", ["PreferLanguage"] = "English", ["TripType"] = "Adventure",
            ["AccomodationType"] = "Hotel", ["TransportType"] = "Car", ["Activities"] = "Hiking", ["Note"] = "Quiet places",
            ["EmergencyPhone"] = "999", ["IsBroadCast"] = isBroadCast ? "true" : "false", ["OperatorId"] = operatorId?.ToString() ?? ""
        };

        /// <summary>The traveller's new request; returns its id.</summary>
        public static async Task<long> CreateRequest(long travellerId, bool isBroadCast, long? operatorId, params string[] files)
        {
            var reply = await Call(HttpMethod.Post, "api/CustomTrip/CreateCustomTripRequest", travellerId, "Traveller",
                Form(TripFields(isBroadCast, operatorId), files.Length == 0 ? new[] { "plan.txt" } : files));
            Assert.True((bool)reply["Status"], reply.ToString());
            return (long)reply["Data"]["ReqId"];
        }

        /// <summary>An offer on reqId, or a revised one on participentId; returns the envelope.</summary>
        public static Task<JObject> Offer(string action, long operatorId, string key, long id, double price = 450) =>
            Call(HttpMethod.Post, "api/CustomTrip/" + action, operatorId, "Operator", Form(new Dictionary<string, string>
            {
                [key] = id.ToString(), ["OfferPrice"] = price.ToString(), ["Note"] = "Seven days, all included"
            }, "offer.pdf"));

        /// <summary>The operator's first offer on reqId; returns its participant and offer ids.</summary>
        public static async Task<(long ParticipentId, long OfferId)> SubmitOffer(long operatorId, long reqId)
        {
            var reply = await Offer("SubmitAnOffer", operatorId, "ReqId", reqId);
            Assert.True((bool)reply["Status"], reply.ToString());
            return ((long)reply["Data"]["ParticipentId"], (long)reply["Data"]["OfferId"]);
        }
    }
}
