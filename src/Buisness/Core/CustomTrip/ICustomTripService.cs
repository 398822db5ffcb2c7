using System.Threading.Tasks;
using DataEntites.Model.CustomTrip;
using Newtonsoft.Json.Linq;

namespace Buisness.Core.CustomTrip
{
    /// <summary>
    /// Custom trip requests, offers and orders. Every method answers the reply envelope of
    /// ObjectSerilization: Status false with a message when a rule refuses.
    /// </summary>
    public interface ICustomTripService
    {
        Task<JObject> CreateCustomTripRequest(CustomTripDTO trip, long travellerId);
        Task<JObject> ReviseOffer(ReviseOfferDTO reviseOffer, long travellerId);
        Task<JObject> AcceptOffer(AcceptOfferDTO acceptOffer, long travellerId);
        Task<JObject> GetMyCustomTripRequests(long travellerId, string status);
        Task<JObject> GetCustomTripDetails(long referenceId, long userId);
        Task<JObject> GetNewCustomTripRequest(long operatorId);
        Task<JObject> SubmitAnOffer(SubmitOfferDTO offer, long operatorId);
        Task<JObject> CreateRevisedOffer(CreateRevisedOfferDTO offer, long operatorId);
        Task<JObject> GetAllCustomTripRequests(int pageNo, int pageSize, string status);
        Task<JObject> GetAllOrders(int pageNo, int pageSize, string orderStatus);
    }
}
