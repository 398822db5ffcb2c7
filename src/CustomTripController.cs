/*
 * Handles the custom-trip workflow over Web API. Travellers post a multipart trip request.
 * Operators post offers and revised offers. Travellers revise or accept offers, and admins page
 * through all requests and orders. Each action validates its input here, takes the caller's Id
 * from GetProfile() and passes a DTO or parameters to ICustomTripService, then returns that
 * service's result through Ok. The multipart actions read HttpContext.Current.Request directly,
 * gather every validation error before building a DTO, and turn each uploaded file into an
 * attachment DTO. Failures are reported differently per action, so clients must check both the
 * HTTP status and the serialized success flag.
 */
using Buisness.Core.CustomTrip;
using DataEntites.Model.CustomTrip;
using DataEntites.Model.TripBooking;
using System.Threading.Tasks;
using System.Web.Http;
using System;
using System.Net;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Linq;
using System.IO;
using Utilties.Genral;
using Buisness.Core.TripBooking;

namespace SoldeNor.Controllers
{
    /// <summary>
    /// GetProfile(), called without a qualifier in CreateCustomTripRequest and through this
    /// elsewhere, is inherited from ExtendedController because this class does not declare it. Its
    /// Id is the only caller identity any action here passes to the service.
    /// </summary>
    public class CustomTripController : SoldeNor.ExtensionController.ExtendedController
    {
        /// <summary>
        /// Every business operation of this controller goes through _customTripService, and each
        /// action ends with exactly one awaited call on it.
        /// </summary>
        private readonly ICustomTripService _customTripService;
        private readonly ITripBooking _tripBooking;
        /// <summary>
        /// Both services arrive through the constructor, so the controller can only be created by a
        /// dependency resolver that can build ICustomTripService and ITripBooking. The readonly
        /// fields are set once here.
        /// </summary>
        public CustomTripController(ICustomTripService customTripService, ITripBooking tripBooking) 
        { 
            _customTripService = customTripService;
            _tripBooking = tripBooking;
        }

        /// <summary>
        /// Takes no parameters: text fields come from HttpContext.Current.Request.Form and uploads
        /// from its Files collection. Unlike the other actions, every failure here comes back as
        /// HTTP 200 with a false flag and a message, including validation errors and exceptions.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> CreateCustomTripRequest()
        {
            try
            {
                // All validation and DTO building run synchronously. The only await is the service
                // call at the end, so httpRequest is read while HttpContext.Current still refers
                // to this request.
                var httpRequest = HttpContext.Current.Request;

                // Check if form data exists
                if (httpRequest.Form.Count == 0)
                {
                    // An empty form stops here with one message, and none of the field checks
                    // below run. A caller who posts nothing therefore does not get the list of
                    // missing fields.
                    return Ok(Utilties.Genral.ObjectSerilization.GetSerilizedWithoutObject("No form data provided", false));
                }

                // Every check below appends to this list instead of returning. One response then
                // reports all problems together, joined with "; ".
                var validationErrors = new List<string>();

                // Validate mandatory fields
                if (string.IsNullOrWhiteSpace(httpRequest.Form["Title"]))
                    validationErrors.Add("Title is required");

                if (string.IsNullOrWhiteSpace(httpRequest.Form["Name"]))
                    validationErrors.Add("Contact name is required");

                // The format check in IsValidEmail runs only on a non-blank value, so a blank
                // email yields one error, not two.
                if (string.IsNullOrWhiteSpace(httpRequest.Form["Email"]))
                    validationErrors.Add("Email is required");
                else if (!IsValidEmail(httpRequest.Form["Email"]))
                    validationErrors.Add("Please provide a valid email address");

                // Phone is only checked for presence, with no length cap, while EmergencyPhone
                // below is limited to 20 characters.
                if (string.IsNullOrWhiteSpace(httpRequest.Form["Phone"]))
                    validationErrors.Add("Phone number is required");

                // Validate numeric fields
                if (!int.TryParse(httpRequest.Form["FromCountry"], out int fromCountry) || fromCountry <= 0)
                    validationErrors.Add("Valid From Country is required");

                // Each location id must parse as an int and be at least 1. When TryParse fails,
                // the out value is 0 and only this one message is added. These out variables are
                // copied into the DTO only when no error was collected.
                if (!int.TryParse(httpRequest.Form["FromPlace"], out int fromPlace) || fromPlace <= 0)
                    validationErrors.Add("Valid From Place is required");

                if (!int.TryParse(httpRequest.Form["ToCountry"], out int toCountry) || toCountry <= 0)
                    validationErrors.Add("Valid To Country is required");

                if (!int.TryParse(httpRequest.Form["ToPlace"], out int toPlace) || toPlace <= 0)
                    validationErrors.Add("Valid To Place is required");

                // Guests and Duration must each be at least 1. Duration is never compared with the
                // dates, so a two-day span with Duration 7 passes.
                if (!int.TryParse(httpRequest.Form["NumberOfGuest"], out int numberOfGuest) || numberOfGuest < 1)
                    validationErrors.Add("Number of guests must be at least 1");

                if (!int.TryParse(httpRequest.Form["Duration"], out int duration) || duration < 1)
                    validationErrors.Add("Trip duration must be at least 1 day");

                // Validate dates
                if (!DateTime.TryParse(httpRequest.Form["StartDate"], out DateTime startDate))
                    validationErrors.Add("Valid start date is required");
                else if (startDate <= DateTime.Now.Date)
                    validationErrors.Add("Start date must be in the future");

                // StartDate above is compared with DateTime.Now.Date, which is midnight today in
                // server time, so a start later today with a time part passes. If StartDate failed
                // to parse, startDate is DateTime.MinValue, so any parsed EndDate passes this
                // ordering check and only the start-date error is reported. An EndDate equal to
                // StartDate is rejected.
                if (!DateTime.TryParse(httpRequest.Form["EndDate"], out DateTime endDate))
                    validationErrors.Add("Valid end date is required");
                else if (endDate <= startDate)
                    validationErrors.Add("End date must be after start date");

                // Validate budget fields
                if (!double.TryParse(httpRequest.Form["MinBudget"], out double minBudget) || minBudget < 0)
                    validationErrors.Add("Valid minimum budget is required (must be 0 or greater)");

                // double.TryParse uses the server's current culture, so which decimal separator is
                // accepted depends on it. A failed parse leaves 0 alongside the error.
                if (!double.TryParse(httpRequest.Form["MaxBudget"], out double maxBudget) || maxBudget < 0)
                    validationErrors.Add("Valid maximum budget is required (must be 0 or greater)");

                // The comparison only runs when maxBudget is above 0, so a maximum of 0 puts no
                // ceiling on the minimum. For example, min 500 with max 0 passes, min 500 with max
                // 300 fails, and min 300 with max 300 passes.
                if (maxBudget > 0 && minBudget > maxBudget)
                    validationErrors.Add("Maximum budget must be greater than or equal to minimum budget");

                // Validate text fields
                if (string.IsNullOrWhiteSpace(httpRequest.Form["PreferLanguage"]))
                    validationErrors.Add("Preferred language is required");
                else if (httpRequest.Form["PreferLanguage"].Length > 100)
                    validationErrors.Add("Preferred language must be 100 characters or less");

                // Length caps count the raw value, including any leading or trailing spaces. The
                // value is not trimmed here or when it is copied into the DTO.
                if (string.IsNullOrWhiteSpace(httpRequest.Form["TripType"]))
                    validationErrors.Add("Trip type is required");
                else if (httpRequest.Form["TripType"].Length > 100)
                    validationErrors.Add("Trip type must be 100 characters or less");

                if (string.IsNullOrWhiteSpace(httpRequest.Form["AccomodationType"]))
                    validationErrors.Add("Accommodation type is required");
                else if (httpRequest.Form["AccomodationType"].Length > 100)
                    validationErrors.Add("Accommodation type must be 100 characters or less");

                if (string.IsNullOrWhiteSpace(httpRequest.Form["TransportType"]))
                    validationErrors.Add("Transport type is required");
                else if (httpRequest.Form["TransportType"].Length > 100)
                    validationErrors.Add("Transport type must be 100 characters or less");

                // Activities allows 500 characters and Note allows 1000, against 100 for the
                // language and type fields. All of these text fields are required.
                if (string.IsNullOrWhiteSpace(httpRequest.Form["Activities"]))
                    validationErrors.Add("Activities description is required");
                else if (httpRequest.Form["Activities"].Length > 500)
                    validationErrors.Add("Activities description must be 500 characters or less");

                if (string.IsNullOrWhiteSpace(httpRequest.Form["Note"]))
                    validationErrors.Add("Note is required");
                else if (httpRequest.Form["Note"].Length > 1000)
                    validationErrors.Add("Note must be 1000 characters or less");

                // Validate IsBroadCast field
                if (!bool.TryParse(httpRequest.Form["IsBroadCast"], out bool isBroadCastVal))
                {
                    // Only "true" or "false" in any letter case parse, so "1" or "yes" fail. A
                    // failed or missing value leaves isBroadCastVal false, so the branch below
                    // then also requires OperatorId.
                    validationErrors.Add("IsBroadCast must be a valid boolean value (true or false)");
                }

                // Validate operator ID logic: if IsBroadCast is true, OperatorId is optional; if false, OperatorId is mandatory
                if (isBroadCastVal)
                {
                    // If broadcast is true, OperatorId is optional
                    if (!string.IsNullOrWhiteSpace(httpRequest.Form["OperatorId"]))
                    {
                        // With broadcast on, an OperatorId that is present must still be a
                        // positive long. A blank one is allowed and becomes null in the DTO
                        // through the same TryParse used there.
                        if (!long.TryParse(httpRequest.Form["OperatorId"], out long operatorIdCheck) || operatorIdCheck <= 0)
                            validationErrors.Add("Operator ID must be a valid positive number if provided");
                    }
                }
                else
                {
                    // If broadcast is false, OperatorId is mandatory
                    if (string.IsNullOrWhiteSpace(httpRequest.Form["OperatorId"]))
                    {
                        // With broadcast off, the request must name an operator with a positive
                        // id. For example, "42" passes, while "0", "-3" or "abc" add the error
                        // below.
                        validationErrors.Add("Operator ID is required when broadcast is false");
                    }
                    else if (!long.TryParse(httpRequest.Form["OperatorId"], out long operatorIdCheck) || operatorIdCheck <= 0)
                    {
                        validationErrors.Add("Operator ID must be a valid positive number");
                    }
                }

                // Validate emergency phone
                if (string.IsNullOrWhiteSpace(httpRequest.Form["EmergencyPhone"]))
                    validationErrors.Add("Emergency phone number is required");
                else if (httpRequest.Form["EmergencyPhone"].Length > 20)
                    validationErrors.Add("Emergency phone number must be 20 characters or less");

                // Validate file uploads - mandatory
                if (httpRequest.Files.Count == 0)
                {
                    // Attachments are mandatory: zero file parts is an error, and each part that
                    // is present is checked in the loop below.
                    validationErrors.Add("At least one attachment is required");
                }
                else
                {
                    for (int i = 0; i < httpRequest.Files.Count; i++)
                    {
                        var file = httpRequest.Files[i];
                        // A null or zero-length part gets a positional message such as "File 2 is
                        // empty or invalid", and the size and type checks are skipped for it.
                        if (file == null || file.ContentLength == 0)
                        {
                            validationErrors.Add($"File {i + 1} is empty or invalid");
                        }
                        else
                        {
                            // 10 * 1024 * 1024 is 10,485,760 bytes. A file of exactly that size
                            // passes and one byte more fails. An oversized file is still
                            // type-checked, so it can add two messages.
                            if (file.ContentLength > 10 * 1024 * 1024) // 10MB limit
                                validationErrors.Add($"File '{file.FileName}' exceeds maximum size of 10MB");

                            // Validate file types
                            var allowedExtensions = new[] { ".jpg", ".jpeg", ".png", ".pdf", ".doc", ".docx", ".txt" };
                            // The extension is lower-cased before the lookup, so "Scan.PDF"
                            // matches ".pdf". A name with no extension gives an empty string,
                            // which is not in the list. Only the name is examined. This list omits
                            // .gif, .bmp, .tiff and .webp, which the offer uploads accept.
                            var fileExtension = Path.GetExtension(file.FileName).ToLower();
                            if (!allowedExtensions.Contains(fileExtension))
                                validationErrors.Add($"File '{file.FileName}' has unsupported format. Allowed: {string.Join(", ", allowedExtensions)}");
                        }
                    }
                }

                // If validation errors exist, return them
                if (validationErrors.Any())
                {
                    // All collected messages go back in one string, for example "Validation
                    // failed: Title is required; Email is required", with HTTP 200 and a false
                    // flag.
                    return Ok(Utilties.Genral.ObjectSerilization.GetSerilizedWithoutObject(
                        "Validation failed: " + string.Join("; ", validationErrors), false));
                }

                // Build CustomTripDTO with proper null handling
                var trip = new CustomTripDTO
                {
                    Title = httpRequest.Form["Title"],
                    FromCountry = fromCountry,
                    FromPlace = fromPlace,
                    ToCountry = toCountry,
                    ToPlace = toPlace,
                    StartDate = startDate,
                    EndDate = endDate,
                    Duration = duration,
                    NumberOfGuest = numberOfGuest,
                    MinBudget = minBudget,
                    MaxBudget = maxBudget,
                    PreferLanguage = httpRequest.Form["PreferLanguage"] ?? "",
                    TripType = httpRequest.Form["TripType"] ?? "",
                    AccomodationType = httpRequest.Form["AccomodationType"] ?? "",
                    TransportType = httpRequest.Form["TransportType"] ?? "",
                    Activities = httpRequest.Form["Activities"] ?? "",
                    Note = httpRequest.Form["Note"] ?? "",
                    IsBroadCast = isBroadCastVal,
                    OperatorId = long.TryParse(httpRequest.Form["OperatorId"], out long operatorId) ? operatorId : (long?)null,
                    Name = httpRequest.Form["Name"],
                    Phone = httpRequest.Form["Phone"],
                    EmergencyPhone = httpRequest.Form["EmergencyPhone"] ?? "",
                    Email = httpRequest.Form["Email"],
                    CustomTripReqAttachments = new List<CustomTripReqAttachmentDTO>()
                };

                // Handle file uploads
                if (httpRequest.Files.Count > 0)
                {
                    // Validation has already required at least one file and rejected any empty
                    // one. Every part therefore reaches this loop non-empty and becomes one
                    // attachment, in upload order.
                    for (int i = 0; i < httpRequest.Files.Count; i++)
                    {
                        var file = httpRequest.Files[i];
                        if (file != null && file.ContentLength > 0)
                        {
                            // Each attachment keeps the HttpPostedFile itself along with its
                            // metadata. AttachmentType is the extension without the dot in its
                            // original case, so "Scan.PDF" gives "PDF" even though validation
                            // compared ".pdf". MimeType is the Content-Type the client declared
                            // for the part.
                            var attachment = new CustomTripReqAttachmentDTO
                            {
                                AttachmentName = file.FileName,
                                AttachmentFile = file,
                                AttachmentType = Path.GetExtension(file.FileName).Replace(".", ""),
                                AttachmentSize = file.ContentLength,
                                MimeType = file.ContentType
                            };

                            trip.CustomTripReqAttachments.Add(attachment);
                        }
                    }
                }

                // The finished DTO, including the uploaded files, goes to the service together
                // with the caller's profile Id. The service's result is returned unchanged.
                var result = await _customTripService.CreateCustomTripRequest(trip, GetProfile().Id);
                return Ok(result);
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the service, is reported as HTTP 200 with
                // a false flag and the exception message appended to the text.
                return Ok(Utilties.Genral.ObjectSerilization.GetSerilizedWithoutObject(
                    "Error processing request: " + ex.Message, false));
            }
        }

        /// <summary>
        /// Revise offer - Only travellers can revise offers
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Traveller")]
        public async Task<IHttpActionResult> ReviseOffer([FromBody] ReviseOfferDTO reviseOffer)
        {
            // Checks run in order, and the first failure returns 400 BadRequest with that single
            // message. The form actions instead collect every error.
            try
            {
                // Validate input
                if (reviseOffer == null)
                {
                    return BadRequest("Request data is required");
                }

                if (reviseOffer.OfferId <= 0)
                {
                    return BadRequest("Valid Offer ID is required");
                }

                if (string.IsNullOrWhiteSpace(reviseOffer.Comment))
                {
                    return BadRequest("Comment is required");
                }

                // This test runs only after the blank test, so Comment is non-null here. 100
                // characters pass and 101 fail.
                if (reviseOffer.Comment.Length > 100)
                {
                    return BadRequest("Comment must be 100 characters or less");
                }

                // Get traveller ID from authenticated user
                long travellerId = this.GetProfile().Id;
                // The Traveller role is required before the action runs. This test additionally
                // rejects a profile whose Id is 0 or negative with 400.
                if (travellerId <= 0)
                {
                    return BadRequest("Invalid or missing traveller authentication");
                }

                // Call service to revise offer
                var result = await _customTripService.ReviseOffer(reviseOffer, travellerId);

                return Ok(result);
            }
            catch (Exception ex)
            {
                // Exceptions become HTTP 500 through InternalServerError. The new Exception
                // carries only the original message and has no inner exception.
                return InternalServerError(new Exception("An error occurred while revising offer: " + ex.Message));
            }
        }

        /// <summary>
        /// Accept offer - Only travellers can accept offers
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Traveller")]
        public async Task<IHttpActionResult> AcceptOffer([FromBody] AcceptOfferDTO acceptOffer)
        {
            // Follows the same fail-fast flow as ReviseOffer. Only OfferId is checked before the
            // traveller Id, and both go to the service.
            try
            {
                // Validate input
                if (acceptOffer == null)
                {
                    return BadRequest("Request data is required");
                }

                if (acceptOffer.OfferId <= 0)
                {
                    return BadRequest("Valid Offer ID is required");
                }

                // Get traveller ID from authenticated user
                long travellerId = this.GetProfile().Id;
                if (travellerId <= 0)
                {
                    return BadRequest("Invalid or missing traveller authentication");
                }

                // Call service to accept offer
                var result = await _customTripService.AcceptOffer(acceptOffer, travellerId);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(new Exception("An error occurred while accepting offer: " + ex.Message));
            }
        }

        // Helper method to validate email format
        private bool IsValidEmail(string email)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(email)) return false;

                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get Traveller's Custom Trip Requests for the logged-in traveller
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "Traveller")]
        public async Task<IHttpActionResult> GetMyCustomTripRequests(string status = null)
        {
            // status is optional. A null, empty or whitespace value skips the check below and is
            // passed to the service unchanged.
            try
            {
                // Get traveller ID from authenticated user
                long travellerId = this.GetProfile().Id;
                if (travellerId <= 0)
                {
                    return BadRequest("Invalid or missing traveller authentication");
                }

                // Validate status parameter if provided
                if (!string.IsNullOrWhiteSpace(status))
                {
                    // The match ignores case, so "pending" is accepted. The value is still
                    // forwarded in the caller's casing, not normalized to "Pending".
                    var validStatuses = new[] { "Pending", "Accepted", "Cancelled", "Rejected" };
                    if (!validStatuses.Contains(status, StringComparer.OrdinalIgnoreCase))
                    {
                        return BadRequest("Invalid status. Valid statuses are: " + string.Join(", ", validStatuses));
                    }
                }

                var result = await _customTripService.GetMyCustomTripRequests(travellerId, status);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(new Exception("An error occurred while retrieving your trip requests: " + ex.Message));
            }
        }

        /// <summary>
        /// Get Custom Trip Details for the logged-in user
        /// </summary>
        [HttpGet]
        public async Task<IHttpActionResult> GetCustomTripDetails(long referenceId)
        {
            // Unlike the traveller and operator reads, this action has no role attribute.
            // referenceId is validated first and the caller's Id second, and both are passed to
            // the service.
            try
            {
                if (referenceId <= 0)
                {
                    return BadRequest("Valid Reference ID is required");
                }

                // Get user ID from authenticated user
                long userId = this.GetProfile().Id;
                if (userId <= 0)
                {
                    return BadRequest("Invalid or missing user authentication");
                }

                var result = await _customTripService.GetCustomTripDetails(referenceId, userId);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(new Exception("An error occurred while retrieving trip details: " + ex.Message));
            }
        }

        /// <summary>
        /// Get new custom trip requests - Only for operators
        /// </summary>
        /// <returns>New custom trip requests for the operator</returns>
        [HttpGet]
        [Authorize(Roles = "Operator")]
        public async Task<IHttpActionResult> GetNewCustomTripRequest()
        {
            // The operator's own Id is the only input sent to the service.
            try
            {
                // Get operator ID from authenticated user
                long userId = this.GetProfile().Id;
                if (userId <= 0)
                {
                    return BadRequest("Invalid or missing user authentication");
                }

                var result = await _customTripService.GetNewCustomTripRequest(userId);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(new Exception("An error occurred while retrieving custom trip offers: " + ex.Message));
            }
        }

        /// <summary>
        /// Submit a custom trip offer - Only for operators
        /// </summary>
        /// <returns>Response with offer submission result</returns>
        [HttpPost]
        [Authorize(Roles = "Operator")]
        public async Task<IHttpActionResult> SubmitAnOffer()
        {
            try
            {
                var httpRequest = HttpContext.Current.Request;
                // Uses the same collect-all validation as CreateCustomTripRequest. Here, though,
                // failures return the error list as a separate payload through GetSerilizedObject,
                // and the operator Id is checked only after the form passes.
                var validationErrors = new List<string>();

                // Validate required fields
                if (string.IsNullOrWhiteSpace(httpRequest.Form["ReqId"]))
                {
                    validationErrors.Add("Request ID is required");
                }
                else if (!long.TryParse(httpRequest.Form["ReqId"], out long reqIdCheck) || reqIdCheck <= 0)
                {
                    // reqIdCheck serves only this range test. The value is parsed again with
                    // long.Parse when the DTO is built, which cannot fail once this check has
                    // passed.
                    validationErrors.Add("Request ID must be a valid positive number");
                }

                // OfferPrice must be strictly above 0, so "0" and "0.00" fail. It is parsed again
                // with double.Parse below from the same string.
                if (string.IsNullOrWhiteSpace(httpRequest.Form["OfferPrice"]))
                {
                    validationErrors.Add("Offer price is required");
                }
                else if (!double.TryParse(httpRequest.Form["OfferPrice"], out double offerPriceCheck) || offerPriceCheck <= 0)
                {
                    validationErrors.Add("Offer price must be a valid positive number");
                }

                // After the blank test, Note must be 10 to 1000 characters, with spaces counted. A
                // 9-character note fails.
                if (string.IsNullOrWhiteSpace(httpRequest.Form["Note"]))
                {
                    validationErrors.Add("Note is required");
                }
                else if (httpRequest.Form["Note"].Length < 10)
                {
                    validationErrors.Add("Note must be at least 10 characters long");
                }
                else if (httpRequest.Form["Note"].Length > 1000)
                {
                    validationErrors.Add("Note must be 1000 characters or less");
                }

                // Validate optional fields
                if (!string.IsNullOrWhiteSpace(httpRequest.Form["TravellerComments"]))
                {
                    // TravellerComments is optional, and a blank value skips this cap. In the DTO
                    // only an absent value becomes an empty string; a whitespace value is stored
                    // as sent.
                    if (httpRequest.Form["TravellerComments"].Length > 500)
                    {
                        validationErrors.Add("Traveller comments must be 500 characters or less");
                    }
                }

                // Validate file uploads
                if (httpRequest.Files.Count == 0)
                {
                    validationErrors.Add("At least one attachment is required");
                }
                else
                {
                    // The offer-side whitelist also admits .gif, .bmp, .tiff and .webp, which the
                    // trip-request upload rejects.
                    var allowedExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tiff", ".webp", ".pdf", ".doc", ".docx", ".txt" };
                    for (int i = 0; i < httpRequest.Files.Count; i++)
                    {
                        var file = httpRequest.Files[i];
                        if (file == null || file.ContentLength == 0)
                        {
                            validationErrors.Add($"File {i + 1} is empty or invalid");
                            // continue skips the size and extension checks for an empty part, so
                            // that part yields exactly one message.
                            continue;
                        }

                        // Anything over 10,485,760 bytes fails. An oversized file with an unlisted
                        // extension yields two messages.
                        if (file.ContentLength > 10 * 1024 * 1024) // 10MB limit
                        {
                            validationErrors.Add($"File '{file.FileName}' exceeds 10MB size limit");
                        }

                        var fileExtension = Path.GetExtension(file.FileName).ToLower();
                        if (!allowedExtensions.Contains(fileExtension))
                        {
                            validationErrors.Add($"File '{file.FileName}' has unsupported extension. Allowed: {string.Join(", ", allowedExtensions)}");
                        }
                    }
                }

                if (validationErrors.Count > 0)
                {
                    // Validation failures return HTTP 200 with the message "Validation failed", a
                    // false flag and the individual errors as the payload object.
                    return Ok(Utilties.Genral.ObjectSerilization.GetSerilizedObject(
                        "Validation failed",
                        false,
                        validationErrors));
                }

                // Because the Id is read only after validation, a bad form is reported before any
                // identity problem. An Id of 0 or below answers 200 with a false flag, where the
                // JSON-body actions answer 400.
                long operatorId = this.GetProfile().Id;
                if (operatorId <= 0)
                {
                    return Ok(Utilties.Genral.ObjectSerilization.GetSerilizedWithoutObject(
                        "Invalid or missing operator authentication",
                        false));
                }

                // The parses below re-read strings that validation already accepted. Note is
                // stored as sent, without trimming.
                var offerDto = new SubmitOfferDTO
                {
                    ReqId = long.Parse(httpRequest.Form["ReqId"]),
                    Note = httpRequest.Form["Note"],
                    OfferPrice = double.Parse(httpRequest.Form["OfferPrice"]),
                    TravellerComments = httpRequest.Form["TravellerComments"] ?? "",
                    Attachments = new List<CustomTripOfferAttachmentDTO>()
                };

                // Handle file uploads
                if (httpRequest.Files.Count > 0)
                {
                    // Every part reaching this loop is non-empty, because validation rejected
                    // empty ones. Each becomes one attachment in upload order, mapped the same way
                    // as the trip-request uploads.
                    for (int i = 0; i < httpRequest.Files.Count; i++)
                    {
                        var file = httpRequest.Files[i];
                        if (file != null && file.ContentLength > 0)
                        {
                            var attachment = new CustomTripOfferAttachmentDTO
                            {
                                AttachmentName = file.FileName,
                                AttachmentFile = file,
                                AttachmentType = Path.GetExtension(file.FileName).Replace(".", ""),
                                AttachmentSize = file.ContentLength,
                                MimeType = file.ContentType
                            };

                            offerDto.Attachments.Add(attachment);
                        }
                    }
                }

                // The operator's Id goes to the service alongside the DTO, and the result is
                // returned unchanged.
                var result = await _customTripService.SubmitAnOffer(offerDto, operatorId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(new Exception("An error occurred while submitting offer: " + ex.Message));
            }
        }

        /// <summary>
        /// Create Revised Offer - Only for operators to modify their existing offers
        /// </summary>
        /// <returns>Response with revised offer creation result</returns>
        [HttpPost]
        [Authorize(Roles = "Operator")]
        public async Task<IHttpActionResult> CreateRevisedOffer()
        {
            // Mirrors SubmitAnOffer field for field, except that the offer is identified by
            // ParticipentId instead of ReqId and the DTO is CreateRevisedOfferDTO. The same limits
            // apply: price above 0, Note of 10 to 1000 characters, TravellerComments up to 500,
            // and at least one attachment of up to 10MB each.
            try
            {
                var httpRequest = HttpContext.Current.Request;
                var validationErrors = new List<string>();

                // Validate required fields
                if (string.IsNullOrWhiteSpace(httpRequest.Form["ParticipentId"]))
                {
                    validationErrors.Add("Participant ID is required");
                }
                else if (!long.TryParse(httpRequest.Form["ParticipentId"], out long participentIdCheck) || participentIdCheck <= 0)
                {
                    validationErrors.Add("Participant ID must be a valid positive number");
                }

                if (string.IsNullOrWhiteSpace(httpRequest.Form["OfferPrice"]))
                {
                    validationErrors.Add("Offer price is required");
                }
                else if (!double.TryParse(httpRequest.Form["OfferPrice"], out double offerPriceCheck) || offerPriceCheck <= 0)
                {
                    validationErrors.Add("Offer price must be a valid positive number");
                }

                if (string.IsNullOrWhiteSpace(httpRequest.Form["Note"]))
                {
                    validationErrors.Add("Note is required");
                }
                else if (httpRequest.Form["Note"].Length < 10)
                {
                    validationErrors.Add("Note must be at least 10 characters long");
                }
                else if (httpRequest.Form["Note"].Length > 1000)
                {
                    validationErrors.Add("Note must be 1000 characters or less");
                }

                // Validate optional fields
                if (!string.IsNullOrWhiteSpace(httpRequest.Form["TravellerComments"]))
                {
                    if (httpRequest.Form["TravellerComments"].Length > 500)
                    {
                        validationErrors.Add("Traveller comments must be 500 characters or less");
                    }
                }

                // Validate file uploads
                if (httpRequest.Files.Count == 0)
                {
                    validationErrors.Add("At least one attachment is required");
                }
                else
                {
                    var allowedExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tiff", ".webp", ".pdf", ".doc", ".docx", ".txt" };
                    for (int i = 0; i < httpRequest.Files.Count; i++)
                    {
                        var file = httpRequest.Files[i];
                        if (file == null || file.ContentLength == 0)
                        {
                            validationErrors.Add($"File {i + 1} is empty or invalid");
                            continue;
                        }

                        if (file.ContentLength > 10 * 1024 * 1024) // 10MB limit
                        {
                            validationErrors.Add($"File '{file.FileName}' exceeds 10MB size limit");
                        }

                        var fileExtension = Path.GetExtension(file.FileName).ToLower();
                        if (!allowedExtensions.Contains(fileExtension))
                        {
                            validationErrors.Add($"File '{file.FileName}' has unsupported extension. Allowed: {string.Join(", ", allowedExtensions)}");
                        }
                    }
                }

                if (validationErrors.Count > 0)
                {
                    return Ok(Utilties.Genral.ObjectSerilization.GetSerilizedObject(
                        "Validation failed",
                        false,
                        validationErrors));
                }

                long operatorId = this.GetProfile().Id;
                if (operatorId <= 0)
                {
                    return Ok(Utilties.Genral.ObjectSerilization.GetSerilizedWithoutObject(
                        "Invalid or missing operator authentication",
                        false));
                }

                // ParticipentId is parsed again from the validated string. The attachments use the
                // same CustomTripOfferAttachmentDTO type as first offers.
                var revisedOfferDto = new CreateRevisedOfferDTO
                {
                    ParticipentId = long.Parse(httpRequest.Form["ParticipentId"]),
                    Note = httpRequest.Form["Note"],
                    OfferPrice = double.Parse(httpRequest.Form["OfferPrice"]),
                    TravellerComments = httpRequest.Form["TravellerComments"] ?? "",
                    Attachments = new List<CustomTripOfferAttachmentDTO>()
                };

                // Handle file uploads
                if (httpRequest.Files.Count > 0)
                {
                    for (int i = 0; i < httpRequest.Files.Count; i++)
                    {
                        var file = httpRequest.Files[i];
                        if (file != null && file.ContentLength > 0)
                        {
                            var attachment = new CustomTripOfferAttachmentDTO
                            {
                                AttachmentName = file.FileName,
                                AttachmentFile = file,
                                AttachmentType = Path.GetExtension(file.FileName).Replace(".", ""),
                                AttachmentSize = file.ContentLength,
                                MimeType = file.ContentType
                            };

                            revisedOfferDto.Attachments.Add(attachment);
                        }
                    }
                }

                var result = await _customTripService.CreateRevisedOffer(revisedOfferDto, operatorId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(new Exception("An error occurred while creating revised offer: " + ex.Message));
            }
        }

        /// <summary>
        /// Get all CustomTripRequests - For Super Admin and Admin
        /// </summary>
        /// <param name="pageNo">Page number (1-based), default is 1</param>
        /// <param name="pageSize">Number of records per page (1-100), default is 10</param>
        /// <param name="status">Optional status filter</param>
        /// <returns>Paginated list of custom trip requests</returns>
        [HttpGet]
        [Authorize(Roles = "Super Admin,Admin")]
        public async Task<IHttpActionResult> GetAllCustomTripRequests(int pageNo = 1, int pageSize = 10, string status = null)
        {
            // Paging values out of range are corrected, not rejected. A pageNo of 0 or -5 becomes
            // 1. A pageSize outside 1 to 100 falls back to 10 rather than the nearest bound, so
            // pageSize 500 is sent as 10.
            try
            {
                // Validate parameters
                if (pageNo < 1)
                {
                    pageNo = 1;
                }
                if (pageSize < 1 || pageSize > 100)
                {
                    pageSize = 10;
                }

                // status is forwarded without validation, including null. GetMyCustomTripRequests,
                // by contrast, accepts only four values.
                var result = await _customTripService.GetAllCustomTripRequests(pageNo, pageSize, status);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(new Exception("An error occurred while retrieving custom trip requests: " + ex.Message));
            }
        }

        /// <summary>
        /// Get all orders - For Super Admin and Admin
        /// </summary>
        /// <param name="pageNo">Page number (1-based), default is 1</param>
        /// <param name="pageSize">Number of records per page (1-100), default is 10</param>
        /// <param name="orderStatus">Optional order status filter</param>
        /// <returns>List of all orders with pagination</returns>
        [HttpGet]
        [Authorize(Roles = "Super Admin,Admin")]
        public async Task<IHttpActionResult> GetAllOrders(int pageNo = 1, int pageSize = 10, string orderStatus = null)
        {
            // Applies the same paging correction as GetAllCustomTripRequests. orderStatus is
            // forwarded as given, including null.
            try
            {
                // Validate parameters
                if (pageNo < 1)
                {
                    pageNo = 1;
                }
                if (pageSize < 1 || pageSize > 100)
                {
                    pageSize = 10;
                }

                var result = await _customTripService.GetAllOrders(pageNo, pageSize, orderStatus);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(new Exception("An error occurred while retrieving orders: " + ex.Message));
            }
        }
    }
}
