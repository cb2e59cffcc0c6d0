/*
 * Looks up the policy id for a customer and folder pair; the id itself may be null.
 */
using CSharpFunctionalExtensions;

namespace Brinefen.Agent.DataModels.Interfaces.Api;

public interface IRentabexAdminApi
{
    Task<IResult<int?>> GetPolicyIdAsync(int customerId, int folderId, CancellationToken cancellationToken = default);
}
