/*
 * Platform hook that closes the running application.
 */
namespace LorreVo.Core.Contracts.Services
{
  public interface ICloseApplicationService
  {
    void CloseApplication();
  }
}
