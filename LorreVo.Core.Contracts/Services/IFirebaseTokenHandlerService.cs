/*
 * Caches a Firebase registration token and sends the registration token to the server.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Services
{
  public interface IFirebaseTokenHandlerService
  {
    Task CacheFirebaseToken(string token);
    Task SendRegistrationTokenToServer(CancellationToken cancellationToken);
  }
}
