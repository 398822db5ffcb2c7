using Newtonsoft.Json.Linq;

namespace Buisness.Core.Operator
{
    /// <summary>
    /// What an operator sees of its own trips and packages.
    /// </summary>
    public interface IOperator
    {
        JObject GetOperatorTripsWithStatus(long operatorId, int statusId);
        JObject GetOperatorPackageInfo(long operatorId);
    }
}
