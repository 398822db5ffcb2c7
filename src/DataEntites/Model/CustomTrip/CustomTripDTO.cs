using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace DataEntites.Model.CustomTrip
{
    /// <summary>
    /// A traveller's custom trip request: the form fields on the way in, the stored row with its
    /// attachments and offers on the way out.
    /// </summary>
    public class CustomTripDTO
    {
        public long Id { get; set; }
        public long TravellerId { get; set; }
        public string Status { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Title { get; set; }
        public int FromCountry { get; set; }
        public int FromPlace { get; set; }
        public int ToCountry { get; set; }
        public int ToPlace { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Duration { get; set; }
        public int NumberOfGuest { get; set; }
        public double MinBudget { get; set; }
        public double MaxBudget { get; set; }
        public string PreferLanguage { get; set; }
        public string TripType { get; set; }
        public string AccomodationType { get; set; }
        public string TransportType { get; set; }
        public string Activities { get; set; }
        public string Note { get; set; }
        public bool IsBroadCast { get; set; }
        public long? OperatorId { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string EmergencyPhone { get; set; }
        public string Email { get; set; }
        public List<CustomTripReqAttachmentDTO> CustomTripReqAttachments { get; set; }
        public List<CustomTripOfferDTO> Offers { get; set; }
    }

    /// <summary>
    /// A file attached to a request. AttachmentFile is the upload itself and is never sent back.
    /// </summary>
    public class CustomTripReqAttachmentDTO
    {
        public long Id { get; set; }
        public string AttachmentName { get; set; }
        public string AttachmentPath { get; set; }
        public string AttachmentType { get; set; }
        public int AttachmentSize { get; set; }
        public string MimeType { get; set; }
        [JsonIgnore]
        public HttpPostedFile AttachmentFile { get; set; }
    }
}
