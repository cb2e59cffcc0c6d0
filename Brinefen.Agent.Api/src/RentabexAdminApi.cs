/*
 * Asks an admin web service for the policy ID of a customer and folder, returning it or any
 * exception's message inside a Result instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using Flurl;
using Flurl.Http;
using Serilog;
using Brinefen.Agent.Api.Contracts;
using Brinefen.Agent.Api.Flurl;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.Logging;

namespace Brinefen.Agent.Api;

public class RentabexAdminApi : IRentabexAdminApi
{
    private readonly string _baseUri;

    public RentabexAdminApi(IEndpointConfig endpointConfig)
    {
        // Uses AuthUrl when set; otherwise replaces every "rmm." in ApiUrl with "admin.", and
        // leaves the base null if both are null.
        _baseUri = endpointConfig.AuthUrl ?? endpointConfig.ApiUrl?.Replace("rmm.", "admin.");
    }

    public async Task<IResult<int?>> GetPolicyIdAsync(int customerId, int folderId, CancellationToken cancellationToken = default)
    {
        using var _ = LogScope.Push();
        try
        {
            var request = _baseUri.AppendPathSegment("/api/brinefen_device/installers/policy_id.json")
                .SetQueryParam("customer_id", customerId)
                .SetQueryParam("folder_id", folderId)
                .ConfigureBrinefenFlurl()
                .WithLogging();

            var response = await request.GetJsonAsync<PolicyIdResponse>(cancellationToken);
            Log.Information("Retrieved policy ID {policyId}.", response?.PolicyId);
            // A null response or PolicyId still yields success carrying null.
            return Result.Success(response?.PolicyId);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error getting device options");
            // Only the message reaches the caller; the full exception is logged above.
            return Result.Failure<int?>(e.Message);
        }
    }
}
