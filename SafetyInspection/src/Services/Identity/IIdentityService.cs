/*
 * Exposes two awaitable boolean checks: one for login, one for the access token.
 */
using System.Threading.Tasks;

namespace SafetyInspection.Services.Identity
{
    public interface IIdentityService
    {
        Task<bool> VerifyLogin();
        Task<bool> VerifyAccessToken();
    }
}
