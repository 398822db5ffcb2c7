using System;

namespace DataEntites.Model.TripBooking
{
    /// <summary>
    /// An order, made when a traveller accepts an offer, with the name of its status.
    /// </summary>
    public class OrderDTO
    {
        public long Id { get; set; }
        public long ReqId { get; set; }
        public long OfferId { get; set; }
        public long TravellerId { get; set; }
        public long OperatorId { get; set; }
        public double Amount { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
