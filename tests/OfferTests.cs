/*
 * Tests follow an offer from submission through a revision request to acceptance, and check the
 * rules that refuse out-of-turn calls. Each test creates its own traveller and operators with
 * fresh ids. Site.SubmitOffer and Site.Offer post multipart forms as the operator, while the
 * traveller's ReviseOffer and AcceptOffer calls post JSON. Results are read back through the
 * request details, whose Offers list is compared as (id, status) pairs in the order the site
 * returns them.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace SoldeNor.Tests
{
    /// <summary>Operators offer on open requests; travellers ask for revisions and accept.</summary>
    public class OfferTests
    {
        /// <summary>
        /// Only the Data object of the details envelope is returned; Call has already asserted a
        /// 200 reply.
        /// </summary>
        private static async Task<JObject> Details(long reqId, long userId, string role) =>
            (JObject)(await Site.Get($"api/CustomTrip/GetCustomTripDetails?referenceId={reqId}", userId, role))["Data"];

        /// <summary>
        /// The pairs keep the reply's order, so the Assert.Equal checks that use them also check
        /// the order.
        /// </summary>
        private static IEnumerable<(long, string)> Offers(JObject details) =>
            details["Offers"].Select(o => ((long)o["Id"], (string)o["Status"]));

        [Fact]
        public async Task NewRequestsAreThoseOpenToTheOperatorAndNotYetOffered()
        {
            long traveller = Site.NewUserId(), named = Site.NewUserId(), other = Site.NewUserId();
            long broadcast = await Site.CreateRequest(traveller, true, null);
            long direct = await Site.CreateRequest(traveller, false, named);

            // The list can hold broadcast requests created by other tests, so these checks test
            // membership rather than equality.
            async Task<IEnumerable<long>> New(long op) =>
                ((JArray)(await Site.Get("api/CustomTrip/GetNewCustomTripRequest", op, "Operator"))["Data"]).Select(r => (long)r["Id"]);
            Assert.Contains(broadcast, await New(named));
            Assert.Contains(direct, await New(named));
            Assert.Contains(broadcast, await New(other));
            // A request aimed at one operator is hidden from every other operator, while a
            // broadcast request is shown to all of them.
            Assert.DoesNotContain(direct, await New(other));

            await Site.SubmitOffer(named, direct);
            // Once the named operator has offered, the request leaves that operator's new list.
            Assert.DoesNotContain(direct, await New(named));
        }

        [Fact]
        public async Task SubmittedOfferIsPendingAndSeenByTravellerAndItsOperatorOnly()
        {
            long traveller = Site.NewUserId(), first = Site.NewUserId(), second = Site.NewUserId();
            long reqId = await Site.CreateRequest(traveller, true, null);
            var (_, firstOffer) = await Site.SubmitOffer(first, reqId);
            var (_, secondOffer) = await Site.SubmitOffer(second, reqId);

            var details = await Details(reqId, traveller, "Traveller");
            // The traveller sees every offer in the order submitted, each starting as Pending.
            Assert.Equal(new[] { (firstOffer, "Pending"), (secondOffer, "Pending") }, Offers(details));
            // offer.pdf is the single file that Site.Offer attaches to each offer.
            Assert.Equal("offer.pdf", (string)details["Offers"][0]["Attachments"].Single()["AttachmentName"]);
            // An operator sees only its own offer, not the competing one.
            Assert.Equal(new[] { (secondOffer, "Pending") }, Offers(await Details(reqId, second, "Operator")));
        }

        [Fact]
        public async Task RevisionRequestThenRevisedOfferThenAcceptance()
        {
            long traveller = Site.NewUserId(), op = Site.NewUserId();
            long reqId = await Site.CreateRequest(traveller, false, op);
            // The participant id is what CreateRevisedOffer is keyed on, rather than the request
            // id.
            var (participent, offer) = await Site.SubmitOffer(op, reqId);

            var revise = await Site.PostJson("api/CustomTrip/ReviseOffer", traveller, "Traveller", new { OfferId = offer, Comment = "Cheaper, please" });
            Assert.True((bool)revise["Status"], revise.ToString());
            var details = await Details(reqId, traveller, "Traveller");
            // Asking for a revision changes the offer's status and stores the traveller's comment
            // on it.
            Assert.Equal("Revision Requested", (string)details["Offers"][0]["Status"]);
            Assert.Equal("Cheaper, please", (string)details["Offers"][0]["Comment"]);

            // The revised offer uses a price of 400, not the default 450, so the order amount
            // below shows which offer was accepted.
            var revised = await Site.Offer("CreateRevisedOffer", op, "ParticipentId", participent, 400);
            Assert.True((bool)revised["Status"], revised.ToString());
            long revisedOffer = (long)revised["Data"]["OfferId"];
            // A revision adds a new Pending offer and marks the earlier one as Revised.
            Assert.Equal(new[] { (offer, "Revised"), (revisedOffer, "Pending") }, Offers(await Details(reqId, traveller, "Traveller")));

            var accept = await Site.PostJson("api/CustomTrip/AcceptOffer", traveller, "Traveller", new { OfferId = revisedOffer });
            Assert.True((bool)accept["Status"], accept.ToString());
            details = await Details(reqId, traveller, "Traveller");
            Assert.Equal("Accepted", (string)details["Status"]);
            Assert.Equal(new[] { (offer, "Revised"), (revisedOffer, "Accepted") }, Offers(details));
            // Because the operator is new, the only order listed under statusId=1 is the one just
            // created.
            var trips = await Site.Get("api/Operator/GetOperatorTripsWithStatus?statusId=1", op, "Operator");
            var order = trips["Data"].Single();
            Assert.Equal((long)accept["Data"]["OrderId"], (long)order["Id"]);
            // The order links the request, the accepted offer and the traveller, and records the
            // revised price of 400.0 with the status name "Confirmed".
            Assert.Equal((reqId, revisedOffer, traveller, 400.0, "Confirmed"),
                ((long)order["ReqId"], (long)order["OfferId"], (long)order["TravellerId"], (double)order["Amount"], (string)order["StatusName"]));
        }

        [Fact]
        public async Task RulesRefuseWithAMessage()
        {
            long traveller = Site.NewUserId(), op = Site.NewUserId(), stranger = Site.NewUserId();
            long reqId = await Site.CreateRequest(traveller, false, op);
            var (participent, offer) = await Site.SubmitOffer(op, reqId);

            // StartsWith is used because the messages may continue past the checked prefix.
            async Task Refused(Task<JObject> call, string message)
            {
                var reply = await call;
                Assert.False((bool)reply["Status"]);
                Assert.StartsWith(message, (string)reply["Message"]);
            }
            // The same operator cannot offer twice on one request.
            await Refused(Site.Offer("SubmitAnOffer", op, "ReqId", reqId), "You have already submitted an offer");
            // A stranger cannot offer on a request aimed at another operator.
            await Refused(Site.Offer("SubmitAnOffer", stranger, "ReqId", reqId), "This custom trip request is not open to you");
            await Refused(Site.Offer("CreateRevisedOffer", stranger, "ParticipentId", participent), "Participant not found");
            // Another traveller's offer is reported as not found, the same as an offer that does
            // not exist.
            await Refused(Site.PostJson("api/CustomTrip/AcceptOffer", Site.NewUserId(), "Traveller", new { OfferId = offer }), "Offer not found");
            await Refused(Site.PostJson("api/CustomTrip/ReviseOffer", Site.NewUserId(), "Traveller", new { OfferId = offer, Comment = "Mine?" }), "Offer not found");

            // The revision's reply is not checked here; it only serves to move the original offer
            // out of Pending.
            await Site.Offer("CreateRevisedOffer", op, "ParticipentId", participent);
            await Refused(Site.PostJson("api/CustomTrip/AcceptOffer", traveller, "Traveller", new { OfferId = offer }), "Only a pending offer");
        }
    }
}
