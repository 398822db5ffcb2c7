/*
 * Tests drive the custom trip request endpoints over HTTP through the Site helpers, checking
 * creation with attachments, listing by status, form validation and who may read a request. Each
 * test makes its own random user ids, so requests stored by other tests stay out of its results.
 * Refusals come back as a 200 envelope with Status false and a Message, except an unknown status
 * filter, which answers 400.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SoldeNor.Tests
{
    /// <summary>Travellers create requests, list them and read them back.</summary>
    public class CustomTripRequestTests
    {
        [Fact]
        public async Task CreatedRequestIsStoredWithItsAttachments()
        {
            long traveller = Site.NewUserId();
            // The request is created for a named operator rather than broadcast, and carries two
            // files, whose order the details reply is expected to keep.
            long reqId = await Site.CreateRequest(traveller, false, Site.NewUserId(), "plan.txt", "map.pdf");

            var details = await Site.Get($"api/CustomTrip/GetCustomTripDetails?referenceId={reqId}", traveller, "Traveller");
            Assert.True((bool)details["Status"]);
            Assert.Equal(traveller, (long)details["Data"]["TravellerId"]);
            // A newly created request starts with the status "Pending".
            Assert.Equal("Pending", (string)details["Data"]["Status"]);
            var attachments = (JArray)details["Data"]["CustomTripReqAttachments"];
            Assert.Equal(new[] { "plan.txt", "map.pdf" }, attachments.Select(a => (string)a["AttachmentName"]));
            // The second attachment is map.pdf, and its type is the extension without the dot.
            Assert.Equal("pdf", (string)attachments[1]["AttachmentType"]);
        }

        [Fact]
        public async Task MyRequestsAreFilteredByStatusIgnoringCase()
        {
            long traveller = Site.NewUserId();
            long first = await Site.CreateRequest(traveller, true, null);
            long second = await Site.CreateRequest(traveller, false, Site.NewUserId());

            // Call asserts a 200 reply, so this helper is only used for filters the site accepts.
            async Task<IEnumerable<long>> Mine(string query) =>
                ((JArray)(await Site.Get("api/CustomTrip/GetMyCustomTripRequests" + query, traveller, "Traveller"))["Data"]).Select(r => (long)r["Id"]);
            // With no filter both requests come back, newest first.
            Assert.Equal(new[] { second, first }, await Mine(""));
            // The lowercase "pending" still matches the stored "Pending", so the filter ignores
            // case.
            Assert.Equal(new[] { second, first }, await Mine("?status=pending"));
            Assert.Empty(await Mine("?status=Accepted"));
            // Send is used instead of Get because an unknown status such as "Open" answers 400,
            // which Call would fail on.
            Assert.Equal(HttpStatusCode.BadRequest, (await Site.Send(HttpMethod.Get, "api/CustomTrip/GetMyCustomTripRequests?status=Open", traveller, "Traveller")).Code);
        }

        [Fact]
        public async Task InvalidFormListsEveryProblemInOneMessage()
        {
            // The form is sent without user headers, and validation still answers 200 with Status
            // false.
            var fields = Site.TripFields(true, null);
            fields["Title"] = "";
            fields["Email"] = "not-an-address";
            // An end date equal to the start date is refused; it has to be strictly later.
            fields["EndDate"] = fields["StartDate"];
            // 900 is above the default maximum budget of 500, which triggers the budget message.
            fields["MinBudget"] = "900";
            var reply = await Site.Call(HttpMethod.Post, "api/CustomTrip/CreateCustomTripRequest", 0, null, Site.Form(fields, "virus.exe"));

            Assert.False((bool)reply["Status"]);
            // All failures are joined with "; " in field order, and the file check comes last with
            // the allowed extensions.
            Assert.Equal("Validation failed: Title is required; Please provide a valid email address; End date must be after start date; "
                + "Maximum budget must be greater than or equal to minimum budget; File 'virus.exe' has unsupported format. "
                + "Allowed: .jpg, .jpeg, .png, .pdf, .doc, .docx, .txt", (string)reply["Message"]);
        }

        [Fact]
        public async Task OperatorIdIsRequiredOnlyWhenNotBroadcast()
        {
            async Task<string> Create(bool broadcast, string operatorId)
            {
                var fields = Site.TripFields(broadcast, null);
                fields["OperatorId"] = operatorId;
                var reply = await Site.Call(HttpMethod.Post, "api/CustomTrip/CreateCustomTripRequest", 0, null, Site.Form(fields, "plan.txt"));
                return (string)reply["Message"];
            }
            Assert.Equal("Validation failed: Operator ID is required when broadcast is false", await Create(false, ""));
            // Even on a broadcast request, an operator id that is given must be a positive number.
            Assert.Equal("Validation failed: Operator ID must be a valid positive number if provided", await Create(true, "-3"));
            // A broadcast request with an empty operator id passes validation.
            Assert.Equal("Custom trip request created successfully", await Create(true, ""));
        }

        [Fact]
        public async Task DetailsAreRefusedToAnotherTraveller()
        {
            long reqId = await Site.CreateRequest(Site.NewUserId(), true, null);
            // A different traveller gets a 200 envelope with Status false rather than an HTTP
            // error.
            var reply = await Site.Get($"api/CustomTrip/GetCustomTripDetails?referenceId={reqId}", Site.NewUserId(), "Traveller");
            Assert.False((bool)reply["Status"]);
            Assert.Equal("You are not allowed to view this custom trip request", (string)reply["Message"]);
        }
    }
}
