/*
 * Carries a custom trip from a traveller's request through operators' offers to an accepted order.
 * Each public method opens its own PostgreSQL connection through Open and answers with the
 * ObjectSerilization envelope. An operator joins a request by SubmitAnOffer, which adds one
 * CustomTripParticipent row plus a Pending offer; later offers go through CreateRevisedOffer on
 * that participant row. The traveller either asks for a revision or accepts, and both first pass
 * CheckPendingOffer. Accepting marks the offer and the request Accepted and writes an Orders row,
 * after which the request takes no new or revised offers.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using Dapper;
using DataEntites.Model.CustomTrip;
using DataEntites.Model.TripBooking;
using Newtonsoft.Json.Linq;
using Npgsql;
using Utilties.Genral;

namespace Buisness.Core.CustomTrip
{
    /// <summary>
    /// Stores custom trip requests, participants, offers and orders in PostgreSQL. Uploaded files
    /// are saved under ~/Uploads. Nothing here touches HttpContext, which Mono loses after an await.
    /// </summary>
    public class CustomTripService : ICustomTripService
    {
        /// <summary>
        /// Read once, when the type is first used; without a SoldeNor entry the lookup yields null
        /// and the type fails to initialise.
        /// </summary>
        private static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["SoldeNor"].ConnectionString;

        /// <summary>
        /// A request is open to an operator (@operatorId) when it is Pending and broadcast, or
        /// names that operator.
        /// </summary>
        private const string OpenTo = "r.Status = 'Pending' and (r.IsBroadCast or r.OperatorId = @operatorId)";

        /// <summary>
        /// The travellerId argument overwrites whatever TravellerId the body carried, and Status is
        /// fixed to Pending in the SQL rather than taken from the DTO. The request row and its
        /// attachment rows share one transaction, so a failing attachment insert leaves no request
        /// behind.
        /// </summary>
        public async Task<JObject> CreateCustomTripRequest(CustomTripDTO trip, long travellerId)
        {
            trip.TravellerId = travellerId;
            using (var db = await Open())
            using (var tx = db.BeginTransaction())
            {
                // Dapper binds each @name to the DTO property of that name, and returning Id hands
                // back the new key in the same round trip.
                long reqId = await db.ExecuteScalarAsync<long>(
                    @"insert into CustomTripRequest (TravellerId, Title, FromCountry, FromPlace, ToCountry, ToPlace, StartDate,
                        EndDate, Duration, NumberOfGuest, MinBudget, MaxBudget, PreferLanguage, TripType, AccomodationType,
                        TransportType, Activities, Note, IsBroadCast, OperatorId, Name, Phone, EmergencyPhone, Email, Status)
                      values (@TravellerId, @Title, @FromCountry, @FromPlace, @ToCountry, @ToPlace, @StartDate,
                        @EndDate, @Duration, @NumberOfGuest, @MinBudget, @MaxBudget, @PreferLanguage, @TripType, @AccomodationType,
                        @TransportType, @Activities, @Note, @IsBroadCast, @OperatorId, @Name, @Phone, @EmergencyPhone, @Email, 'Pending')
                      returning Id", trip, tx);
                await SaveAttachments(db, tx, "CustomTripReqAttachment", "ReqId", reqId, trip.CustomTripReqAttachments);
                tx.Commit();
                return ObjectSerilization.GetSerilizedObject("Custom trip request created successfully", true, new { ReqId = reqId });
            }
        }

        /// <summary>
        /// A null status lists every request of the traveller; otherwise the match ignores case, so
        /// 'pending' finds rows stored as 'Pending'. Rows come newest first, and Id breaks ties
        /// between equal CreatedDate values.
        /// </summary>
        public async Task<JObject> GetMyCustomTripRequests(long travellerId, string status)
        {
            using (var db = await Open())
            {
                var trips = await db.QueryAsync<CustomTripDTO>(
                    @"select * from CustomTripRequest where TravellerId = @travellerId
                      and (@status is null or lower(Status) = lower(@status)) order by CreatedDate desc, Id desc",
                    new { travellerId, status });
                return ObjectSerilization.GetSerilizedObject("Custom trip requests retrieved successfully", true, trips);
            }
        }

        /// <summary>
        /// Loads the request, checks that the caller may see it, then fills in its attachments and
        /// the offers visible to that caller, each offer with its own files.
        /// </summary>
        public async Task<JObject> GetCustomTripDetails(long referenceId, long userId)
        {
            // Only an operator's id is matched against the operators a request is open to. The
            // sign-in puts the caller on the thread, which is still set before the first await.
            bool isOperator = Thread.CurrentPrincipal.IsInRole("Operator");
            using (var db = await Open())
            {
                // One argument object serves several queries; userId goes in as operatorId because
                // OpenTo and the participant test both refer to @operatorId.
                var args = new { referenceId, operatorId = userId };
                var trip = await db.QueryFirstOrDefaultAsync<CustomTripDTO>("select * from CustomTripRequest where Id = @referenceId", args);
                if (trip == null)
                    return ObjectSerilization.GetSerilizedWithoutObject("Custom trip request not found", false);

                // The traveller who made the request sees every offer; an operator it is open to,
                // or who takes part in it, sees only its own.
                bool isTraveller = trip.TravellerId == userId;
                // The exists query runs only for an operator who is not the request's traveller.
                // Example: operator 7 passes on a broadcast Pending request; once that request is
                // Accepted, operator 7 still passes only if a CustomTripParticipent row ties it to
                // the request.
                if (!isTraveller && !(isOperator && await db.ExecuteScalarAsync<bool>(
                        "select exists(select 1 from CustomTripRequest r where r.Id = @referenceId and (" + OpenTo +
                        " or exists(select 1 from CustomTripParticipent p where p.ReqId = r.Id and p.OperatorId = @operatorId)))", args)))
                    return ObjectSerilization.GetSerilizedWithoutObject("You are not allowed to view this custom trip request", false);

                trip.CustomTripReqAttachments = (await db.QueryAsync<CustomTripReqAttachmentDTO>(
                    "select * from CustomTripReqAttachment where ReqId = @referenceId order by Id", args)).ToList();
                // With @isTraveller true every participant's offers come through; with false only
                // rows whose participant is the caller. Offers of every status are listed, revised
                // and accepted ones included.
                trip.Offers = (await db.QueryAsync<CustomTripOfferDTO>(
                    @"select o.*, p.ReqId, p.OperatorId from CustomTripOffer o join CustomTripParticipent p on p.Id = o.ParticipentId
                      where p.ReqId = @referenceId and (@isTraveller or p.OperatorId = @operatorId) order by o.Id",
                    new { referenceId, operatorId = userId, isTraveller })).ToList();
                // All offer files of the request are read in one query and split by OfferId in
                // memory, so files of offers the caller may not see are attached to no listed
                // offer.
                var files = await db.QueryAsync<CustomTripOfferAttachmentDTO>(
                    @"select a.* from CustomTripOfferAttachment a join CustomTripOffer o on o.Id = a.OfferId
                      join CustomTripParticipent p on p.Id = o.ParticipentId where p.ReqId = @referenceId order by a.Id", args);
                foreach (var offer in trip.Offers)
                    offer.Attachments = files.Where(f => f.OfferId == offer.Id).ToList();
                return ObjectSerilization.GetSerilizedObject("Custom trip details retrieved successfully", true, trip);
            }
        }

        /// <summary>
        /// Lists requests open to this operator that it has not joined yet; once SubmitAnOffer adds
        /// its participant row, the request leaves this list even while it is still Pending.
        /// </summary>
        public async Task<JObject> GetNewCustomTripRequest(long operatorId)
        {
            using (var db = await Open())
            {
                var trips = await db.QueryAsync<CustomTripDTO>(
                    "select r.* from CustomTripRequest r where " + OpenTo +
                    @" and not exists(select 1 from CustomTripParticipent p where p.ReqId = r.Id and p.OperatorId = @operatorId)
                      order by r.CreatedDate desc, r.Id desc",
                    new { operatorId });
                return ObjectSerilization.GetSerilizedObject("New custom trip requests retrieved successfully", true, trips);
            }
        }

        /// <summary>
        /// The three checks run in this order so each refusal has its own message: missing request,
        /// request not open to this operator (not Pending, or not broadcast and naming another
        /// operator), and an existing participant row. Returning before Commit disposes the
        /// transaction and writes nothing.
        /// </summary>
        public async Task<JObject> SubmitAnOffer(SubmitOfferDTO offer, long operatorId)
        {
            using (var db = await Open())
            using (var tx = db.BeginTransaction())
            {
                var args = new { offer.ReqId, operatorId };
                if (!await db.ExecuteScalarAsync<bool>("select exists(select 1 from CustomTripRequest where Id = @ReqId)", args, tx))
                    return ObjectSerilization.GetSerilizedWithoutObject("Custom trip request not found", false);
                if (!await db.ExecuteScalarAsync<bool>("select exists(select 1 from CustomTripRequest r where r.Id = @ReqId and " + OpenTo + ")", args, tx))
                    return ObjectSerilization.GetSerilizedWithoutObject("This custom trip request is not open to you", false);
                if (await db.ExecuteScalarAsync<bool>("select exists(select 1 from CustomTripParticipent where ReqId = @ReqId and OperatorId = @operatorId)", args, tx))
                    return ObjectSerilization.GetSerilizedWithoutObject("You have already submitted an offer for this request; send a revised offer instead", false);

                // The participant row ties this operator to the request; its id is what
                // CreateRevisedOffer later expects, and the first offer hangs from it.
                long participentId = await db.ExecuteScalarAsync<long>(
                    "insert into CustomTripParticipent (ReqId, OperatorId) values (@ReqId, @operatorId) returning Id", args, tx);
                long offerId = await InsertOffer(db, tx, participentId, offer.OfferPrice, offer.Note, offer.TravellerComments, offer.Attachments);
                tx.Commit();
                return ObjectSerilization.GetSerilizedObject("Offer submitted successfully", true, new { ParticipentId = participentId, OfferId = offerId });
            }
        }

        public async Task<JObject> CreateRevisedOffer(CreateRevisedOfferDTO offer, long operatorId)
        {
            using (var db = await Open())
            using (var tx = db.BeginTransaction())
            {
                // The lookup matches both the participant id and operatorId, so a participant row
                // belonging to another operator reads as not found.
                var args = new { offer.ParticipentId, operatorId };
                string requestStatus = await db.QueryFirstOrDefaultAsync<string>(
                    @"select r.Status from CustomTripParticipent p join CustomTripRequest r on r.Id = p.ReqId
                      where p.Id = @ParticipentId and p.OperatorId = @operatorId", args, tx);
                if (requestStatus == null)
                    return ObjectSerilization.GetSerilizedWithoutObject("Participant not found", false);
                if (requestStatus != "Pending")
                    return ObjectSerilization.GetSerilizedWithoutObject("This custom trip request is no longer pending", false);

                // Earlier offers still awaiting the traveller turn Revised before the new Pending
                // offer is inserted, leaving the participant with a single Pending offer.
                await db.ExecuteAsync(
                    "update CustomTripOffer set Status = 'Revised' where ParticipentId = @ParticipentId and Status in ('Pending', 'Revision Requested')",
                    args, tx);
                long offerId = await InsertOffer(db, tx, offer.ParticipentId, offer.OfferPrice, offer.Note, offer.TravellerComments, offer.Attachments);
                tx.Commit();
                return ObjectSerilization.GetSerilizedObject("Revised offer created successfully", true, new { offer.ParticipentId, OfferId = offerId });
            }
        }

        /// <summary>
        /// Runs without a transaction because it writes one row; CheckPendingOffer limits it to
        /// offers on the traveller's own requests.
        /// </summary>
        public async Task<JObject> ReviseOffer(ReviseOfferDTO reviseOffer, long travellerId)
        {
            using (var db = await Open())
            {
                string refusal = await CheckPendingOffer(db, null, reviseOffer.OfferId, travellerId);
                if (refusal != null)
                    return ObjectSerilization.GetSerilizedWithoutObject(refusal, false);

                // Dapper binds OfferId and Comment straight from the DTO, and the new Comment
                // replaces any earlier one on the offer.
                await db.ExecuteAsync("update CustomTripOffer set Status = 'Revision Requested', Comment = @Comment where Id = @OfferId", reviseOffer);
                return ObjectSerilization.GetSerilizedWithoutObject("Revision requested successfully", true);
            }
        }

        /// <summary>
        /// The check, both status updates and the order insert share one transaction, so no order
        /// exists unless its offer and request are both Accepted.
        /// </summary>
        public async Task<JObject> AcceptOffer(AcceptOfferDTO acceptOffer, long travellerId)
        {
            using (var db = await Open())
            using (var tx = db.BeginTransaction())
            {
                string refusal = await CheckPendingOffer(db, tx, acceptOffer.OfferId, travellerId);
                if (refusal != null)
                    return ObjectSerilization.GetSerilizedWithoutObject(refusal, false);

                var args = new { acceptOffer.OfferId, travellerId };
                // Two statements in one command: the offer first, then the request found through
                // the offer's participant row. Other offers keep their status, but the request is
                // no longer Pending, so CheckPendingOffer refuses them from now on.
                await db.ExecuteAsync(
                    @"update CustomTripOffer set Status = 'Accepted' where Id = @OfferId;
                      update CustomTripRequest set Status = 'Accepted' where Id =
                        (select p.ReqId from CustomTripOffer o join CustomTripParticipent p on p.Id = o.ParticipentId where o.Id = @OfferId)", args, tx);
                // The order copies request, operator and price from the offer, so Amount equals
                // the accepted OfferPrice; the traveller id comes from the caller, and every new
                // order gets StatusId 1.
                long orderId = await db.ExecuteScalarAsync<long>(
                    @"insert into Orders (ReqId, OfferId, TravellerId, OperatorId, Amount, StatusId)
                      select p.ReqId, o.Id, @travellerId, p.OperatorId, o.OfferPrice, 1
                      from CustomTripOffer o join CustomTripParticipent p on p.Id = o.ParticipentId where o.Id = @OfferId
                      returning Id", args, tx);
                tx.Commit();
                return ObjectSerilization.GetSerilizedObject("Offer accepted successfully", true, new { OrderId = orderId });
            }
        }

        /// <summary>
        /// A null status returns all requests; unlike GetMyCustomTripRequests, the match here is
        /// exact and case-sensitive.
        /// </summary>
        public Task<JObject> GetAllCustomTripRequests(int pageNo, int pageSize, string status)
        {
            return GetPage<CustomTripDTO>("*", "from CustomTripRequest where @status is null or Status = @status",
                "CreatedDate desc, Id desc", pageNo, pageSize, status, "Custom trip requests retrieved successfully");
        }

        /// <summary>
        /// The filter compares the status name from OrderStatus, not StatusId, and the same from
        /// clause, join included, feeds the count.
        /// </summary>
        public Task<JObject> GetAllOrders(int pageNo, int pageSize, string orderStatus)
        {
            return GetPage<OrderDTO>("o.*, s.Name as StatusName",
                "from Orders o join OrderStatus s on s.Id = o.StatusId where @status is null or s.Name = @status",
                "o.CreatedDate desc, o.Id desc", pageNo, pageSize, orderStatus, "Orders retrieved successfully");
        }

        /// <summary>
        /// Each call opens a new connection that the caller owns and must dispose; every caller
        /// here wraps it in using.
        /// </summary>
        private static async Task<NpgsqlConnection> Open()
        {
            var db = new NpgsqlConnection(ConnectionString);
            await db.OpenAsync();
            return db;
        }

        /// <summary>
        /// One page of rows, newest first, with the total count of rows that pass the filter.
        /// </summary>
        private static async Task<JObject> GetPage<T>(string columns, string from, string orderBy, int pageNo, int pageSize, string status, string message)
        {
            using (var db = await Open())
            {
                // The offset is computed in long so pageNo times pageSize cannot overflow int; for
                // example, pageNo 3 with pageSize 20 skips 40 rows. columns, from and orderBy are
                // spliced into the SQL text, and only status, limit and offset go as parameters.
                var args = new { status, limit = pageSize, offset = (pageNo - 1L) * pageSize };
                var items = await db.QueryAsync<T>($"select {columns} {from} order by {orderBy} limit @limit offset @offset", args);
                // The count reuses the from and where text without order or limit, so TotalCount
                // covers every matching row, not just this page.
                long totalCount = await db.ExecuteScalarAsync<long>("select count(*) " + from, args);
                return ObjectSerilization.GetSerilizedObject(message, true, new { TotalCount = totalCount, PageNo = pageNo, PageSize = pageSize, Items = items });
            }
        }

        /// <summary>
        /// Why the traveller may not act on the offer, or null when it is Pending on a Pending
        /// request of theirs.
        /// </summary>
        private static async Task<string> CheckPendingOffer(IDbConnection db, IDbTransaction tx, long offerId, long travellerId)
        {
            // With no row, Dapper returns the default tuple, so both statuses are null; the join
            // on TravellerId makes another traveller's offer look missing.
            var (offerStatus, requestStatus) = await db.QueryFirstOrDefaultAsync<(string, string)>(
                @"select o.Status, r.Status from CustomTripOffer o join CustomTripParticipent p on p.Id = o.ParticipentId
                  join CustomTripRequest r on r.Id = p.ReqId where o.Id = @offerId and r.TravellerId = @travellerId",
                new { offerId, travellerId }, tx);
            if (offerStatus == null)
                return "Offer not found";
            // The request is checked before the offer, so every offer on an Accepted request gets
            // this message. Example: a Revised offer on a Pending request fails the next test, and
            // the message ends with 'this one is Revised'.
            if (requestStatus != "Pending")
                return "This custom trip request is no longer pending";
            if (offerStatus != "Pending")
                return "Only a pending offer can be revised or accepted; this one is " + offerStatus;
            return null;
        }

        /// <summary>
        /// Every new offer starts as Pending, and its attachments go in under the same transaction
        /// with the new OfferId as owner.
        /// </summary>
        private static async Task<long> InsertOffer(IDbConnection db, IDbTransaction tx, long participentId, double offerPrice, string note,
            string travellerComments, List<CustomTripOfferAttachmentDTO> attachments)
        {
            long offerId = await db.ExecuteScalarAsync<long>(
                @"insert into CustomTripOffer (ParticipentId, OfferPrice, Note, TravellerComments, Status)
                  values (@participentId, @offerPrice, @note, @travellerComments, 'Pending') returning Id",
                new { participentId, offerPrice, note, travellerComments }, tx);
            await SaveAttachments(db, tx, "CustomTripOfferAttachment", "OfferId", offerId, attachments);
            return offerId;
        }

        /// <summary>
        /// Saves each upload under ~/Uploads with a new name and stores its row, keyed by
        /// ownerColumn = ownerId, in table.
        /// </summary>
        private static async Task SaveAttachments<T>(IDbConnection db, IDbTransaction tx, string table, string ownerColumn, long ownerId,
            IEnumerable<T> attachments) where T : CustomTripReqAttachmentDTO
        {
            // A null attachment list saves nothing.
            foreach (var attachment in attachments ?? Enumerable.Empty<T>())
            {
                // MapPath needs HttpContext, so the file is placed from the application's own path.
                string name = Guid.NewGuid().ToString("N") + Path.GetExtension(attachment.AttachmentName);
                // The GUID in N format is 32 hex digits with no dashes, followed by the original
                // extension only, so two uploads with the same name do not overwrite each other.
                // The name the client sent survives in AttachmentName.
                attachment.AttachmentPath = "~/Uploads/" + name;
                // CreateDirectory does nothing when the folder already exists, so it can run for
                // every file.
                Directory.CreateDirectory(Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "Uploads"));
                attachment.AttachmentFile.SaveAs(Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "Uploads", name));

                // table and ownerColumn are spliced into the SQL text, so callers pass fixed
                // names; the row values travel as parameters.
                await db.ExecuteAsync(
                    $@"insert into {table} ({ownerColumn}, AttachmentName, AttachmentPath, AttachmentType, AttachmentSize, MimeType)
                       values (@ownerId, @AttachmentName, @AttachmentPath, @AttachmentType, @AttachmentSize, @MimeType)",
                    new { ownerId, attachment.AttachmentName, attachment.AttachmentPath, attachment.AttachmentType, attachment.AttachmentSize, attachment.MimeType }, tx);
            }
        }
    }
}
