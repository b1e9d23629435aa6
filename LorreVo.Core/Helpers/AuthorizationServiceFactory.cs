/*
 * Builds a new AuthorizationService on every call from a fresh AuthConfig and the
 * IAuthorizationUIService in the MvvmCross container, which must already be registered there.
 */
using MvvmCross;
using LorreVo.Auth;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Core.Helpers
{
    public static class AuthorizationServiceFactory
    {
        public static AuthorizationService GetAuthorizationServiceInstance()
        {
            return new AuthorizationService(new AuthConfig(), Mvx.IoCProvider.Resolve<IAuthorizationUIService>());
        }
    }
}
