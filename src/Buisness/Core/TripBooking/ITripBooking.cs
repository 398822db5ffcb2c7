namespace Buisness.Core.TripBooking
{
    /// <summary>
    /// Trip bookings. CustomTripController is handed one but calls no member of it.
    /// </summary>
    public interface ITripBooking
    {
    }

    /// <summary>
    /// The class the container hands out for ITripBooking.
    /// </summary>
    public class TripBookingService : ITripBooking
    {
    }
}
