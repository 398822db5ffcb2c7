/*
 * Answers an operator's own orders in a given status, and its packages. Each call runs one
 * synchronous Dapper query and wraps the rows in the ObjectSerilization envelope.
 */
using System.Configuration;
using Dapper;
using DataEntites.Model.TripBooking;
using Newtonsoft.Json.Linq;
using Npgsql;
using Utilties.Genral;

namespace Buisness.Core.Operator
{
    /// <summary>
    /// Reads an operator's orders and packages from PostgreSQL.
    /// </summary>
    public class OperatorService : IOperator
    {
        private static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["SoldeNor"].ConnectionString;

        public JObject GetOperatorTripsWithStatus(long operatorId, int statusId)
        {
            // The connection is never opened here; Dapper opens a closed connection for the query
            // and closes it afterwards.
            using (var db = new NpgsqlConnection(ConnectionString))
            {
                var trips = db.Query<OrderDTO>(
                    @"select o.*, s.Name as StatusName from Orders o join OrderStatus s on s.Id = o.StatusId
                      where o.OperatorId = @operatorId and o.StatusId = @statusId order by o.CreatedDate desc, o.Id desc",
                    new { operatorId, statusId });
                return ObjectSerilization.GetSerilizedObject("Trips retrieved successfully", true, trips);
            }
        }

        public JObject GetOperatorPackageInfo(long operatorId)
        {
            using (var db = new NpgsqlConnection(ConnectionString))
            {
                // Each alias is quoted because PostgreSQL folds unquoted names to lower case, and
                // these untyped rows would otherwise reach JSON with lower-case keys.
                var packages = db.Query(
                    @"select Id as ""Id"", OperatorId as ""OperatorId"", Title as ""Title"", Price as ""Price""
                      from Package where OperatorId = @operatorId order by Id",
                    new { operatorId });
                return ObjectSerilization.GetSerilizedObject("Packages retrieved successfully", true, packages);
            }
        }
    }
}
