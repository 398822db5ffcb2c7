using System;
using System.Collections.Generic;

namespace DataEntites.Model.CustomTrip
{
    /// <summary>
    /// An operator's first offer on a request.
    /// </summary>
    public class SubmitOfferDTO
    {
        public long ReqId { get; set; }
        public string Note { get; set; }
        public double OfferPrice { get; set; }
        public string TravellerComments { get; set; }
        public List<CustomTripOfferAttachmentDTO> Attachments { get; set; }
    }

    /// <summary>
    /// A new offer on the operator's existing participant entry.
    /// </summary>
    public class CreateRevisedOfferDTO
    {
        public long ParticipentId { get; set; }
        public string Note { get; set; }
        public double OfferPrice { get; set; }
        public string TravellerComments { get; set; }
        public List<CustomTripOfferAttachmentDTO> Attachments { get; set; }
    }

    /// <summary>
    /// A stored offer as the request's details list it.
    /// </summary>
    public class CustomTripOfferDTO : SubmitOfferDTO
    {
        public long Id { get; set; }
        public long ParticipentId { get; set; }
        public long OperatorId { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// A file attached to an offer.
    /// </summary>
    public class CustomTripOfferAttachmentDTO : CustomTripReqAttachmentDTO
    {
        public long OfferId { get; set; }
    }

    /// <summary>
    /// The traveller's request for a revision of a pending offer.
    /// </summary>
    public class ReviseOfferDTO
    {
        public long OfferId { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// The traveller's acceptance of a pending offer.
    /// </summary>
    public class AcceptOfferDTO
    {
        public long OfferId { get; set; }
    }
}
